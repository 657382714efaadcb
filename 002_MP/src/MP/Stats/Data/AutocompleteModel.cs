/*
 * Holds two settable strings, a label field and a value field, with no logic of its own.
 */
namespace MP.Stats.Data
{
    public class AutocompleteModel
    {
        #region Public Properties

        public string LabelField { get; set; }
        public string ValueField { get; set; }

        #endregion Public Properties
    }
}
