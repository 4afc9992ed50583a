using System;
using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    //
    // Summary:
    //      Provides a masked editing cell.  Includes
    //      features for masking and setting how that
    //      mask is validated 
    public class DataGridViewMaskedEditCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// Null until the first edit of this cell. Until then, ValueType falls back to the base
        /// type.
        /// </summary>
        private DataGridViewMaskedEditColumn pColumn;

        public DataGridViewMaskedEditCell()
        {
        }

        //
        // Summary:
        //      Called when an editing control is created.  Responsible
        //      for properly initializing the control based on
        //      this cell's values
        //
        // Parameters:
        //   rowIndex:
        //     The row of the cell to be edited.
        //
        //   initialFormattedValue:
        //     Contains the string value of the cell before editing begins.
        //
        //   dataGridViewCellStyle:
        //     A System.Windows.Forms.DataGridViewCellStyle representing the style of the cell
        //     to be edited.
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The base call runs first. The text, mask and prompt set below are then applied on
            // top of what it configures.
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            //Store a reference to this cell's column for easier access during validation
            pColumn = (DataGridViewMaskedEditColumn)this.OwningColumn;

            // The cast throws if EditType is changed to a control of another type.
            DataGridViewMaskedEditControl ctl = (DataGridViewMaskedEditControl)this.DataGridView.EditingControl;

            //Ensure the control has a valid value, and copy the values from the cell
            //to the control
            if (this.Value != null)
            {
                ctl.Text = this.Value.ToString();
            }
            else
            {
                ctl.Text = "";
            }

            // These are copied from the column on every edit. The grid reuses one editing control
            // per type, so settings from another column must not carry over.
            ctl.ValidatingType = pColumn.ValidatingType;
            ctl.Mask = pColumn.Mask;
            ctl.PromptChar = pColumn.PromptChar;            
        }

        //
        // Summary:
        //      Returns the type of the editing control
        public override Type EditType
        {
            get
            {
                return typeof(DataGridViewMaskedEditControl);
            }
        }

        //
        // Returns the type of value being entered in the cell (from the column)
        public override Type ValueType
        {
            get
            {
                // Before any edit this returns the base type. Afterwards it returns the column's
                // ValidatingType, which may itself be null.
                if (pColumn == null)
                    return base.ValueType;
                return pColumn.ValidatingType;
            }
        }

        //
        // Summary:
        //      Ensure that a new instance of this cell type will contain the correct
        //      default value
        public override object DefaultNewRowValue
        {
            get
            {
                return "";
            }
        }
    }
}
