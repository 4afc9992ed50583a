using System;
using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    /// <summary>
    /// Column of DataGridViewMaskedEditCell. Its cells copy Mask, PromptChar and ValidatingType into
    /// their editor on every edit.
    /// </summary>
    public class DataGridViewMaskedEditColumn : DataGridViewColumn
    {
        public DataGridViewMaskedEditColumn()
            : base(new DataGridViewMaskedEditCell())
        {
            PromptChar = '_';
            // The cells hand this to the grid as their ValueType, which must not be null.
            ValidatingType = typeof(string);
        }

        public string Mask { get; set; }

        public char PromptChar { get; set; }

        public Type ValidatingType { get; set; }
    }
}
