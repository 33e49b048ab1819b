/*
 * Tests OrderedDictionary by key and by position. Also checks that a Definition survives the trip
 * through JSON, Compress and Base64 and back.
 */
using System;
using System.Linq;
using System.Text;
using Elrobex.API.Responses.Workview;
using Elrobex.API.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elrobex.API.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void OrderedDictionaryKeepsInsertionOrderUnderBothIndexers()
		{
			var titles = new OrderedDictionary<string, string>() { { "time", "2024" }, { "region", "North" } };
			// Setting an existing key keeps that key's position, while a new key is added at the
			// end. The int indexer sets by position, so titles[1] replaces region's value.
			titles["version"] = "Budget";
			titles["time"] = "2025";
			titles[1] = "South";

			Assert.Equal(new[] { "time", "region", "version" }, titles.Select(t => t.Key));
			Assert.Equal(new[] { "2025", "South", "Budget" }, Enumerable.Range(0, titles.Count).Select(i => titles[i]));
			Assert.Equal("South", titles["region"]);
		}

		[Fact]
		public void DefinitionRoundTripsThroughCompressAndDecompress()
		{
			// The name contains a non-ASCII character so that the UTF-8 round trip is exercised.
			// "extra" is not a Definition member but must survive in Fields. Titles[1] reads the
			// second title by position.
			var definition = JObject.Parse("{result:'1',name:'Sales » Plan',titles:{time:{dimension:'Time'},region:{dimension:'Region'}},extra:[1,2]}").ToObject<Definition>();

			string stored = Convert.ToBase64String(Utilities.Compress(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(definition))));
			var read = JsonConvert.DeserializeObject<Definition>(Encoding.UTF8.GetString(Utilities.Decompress(Convert.FromBase64String(stored))));

			Assert.Equal("Sales » Plan", read.Name);
			Assert.Equal(new[] { "time", "region" }, read.Titles.Keys);
			Assert.Equal("Region", read.Titles[1].Dimension);
			Assert.Equal("[1,2]", read.Fields["extra"].ToString(Formatting.None));
		}
	}
}
