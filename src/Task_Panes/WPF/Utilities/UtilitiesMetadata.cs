/*
 * Plain data holders for what an explorer tree item refers to. Both classes implement the empty
 * IMetadata interface, so one reference can hold either and be told apart by its runtime type.
 */
using Elrobex.API.v1.Responses.DimensionRoutes;

namespace DrateTra.Task_Panes.WPF.Utilities
{
    /// <summary>
    /// What an explorer tree item stands for (a workview or a dimension).
    /// </summary>
    public interface IMetadata
    {
    }

    public class WorkviewMetadata : IMetadata
    {
        public string WorkviewId { get; set; }
        public string WorkviewName { get; set; }
        public string ModelId { get; set; }
        public string AppName { get; set; }
        public string CubeId { get; set; }
        public string Id { get; set; }
    }

    public class DimensionMetadata : IMetadata
    {
        public string ModelId { get; set; }
        public string DimensionId { get; set; }
        public string DimensionName { get; set; }
    }
}
