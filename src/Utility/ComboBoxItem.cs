/*
 * Holds a display text, a string tag and an arbitrary value, and shows as its text.
 */
namespace DrateTra.Utility {
    class ComboBoxItem {
        public string Text { get; set; }
        public string Tag { get; set; }
        public object Value { get; set; }

        public override string ToString() {
            return Text;
        }
    }
}
