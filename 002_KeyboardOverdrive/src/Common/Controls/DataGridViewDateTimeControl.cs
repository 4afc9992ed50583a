using System;
using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    /// <summary>
    /// Editor of DataGridViewDateTimeCell: a calendar for the date above a picker for the time.
    /// The date and time picked are committed as the cell's text.
    /// </summary>
    public class DataGridViewDateTimeControl : UserControl, IDataGridViewEditingControl
    {
        private MonthCalendar calendar = new MonthCalendar();
        private DateTimePicker timePicker = new DateTimePicker();

        public DataGridViewDateTimeControl()
        {
            calendar.MaxSelectionCount = 1;
            calendar.Dock = DockStyle.Top;
            timePicker.Format = DateTimePickerFormat.Time;
            timePicker.ShowUpDown = true;
            timePicker.Dock = DockStyle.Bottom;
            calendar.DateChanged += OnValueChanged;
            timePicker.ValueChanged += OnValueChanged;
            Controls.Add(calendar);
            Controls.Add(timePicker);
        }

        public DataGridView EditingControlDataGridView { get; set; }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        /// <summary>
        /// The cell's text in, shown when it reads as a date; the picked date and time out.
        /// </summary>
        public object EditingControlFormattedValue
        {
            get { return (calendar.SelectionStart.Date + timePicker.Value.TimeOfDay).ToString(); }
            set
            {
                DateTime date;
                if (DateTime.TryParse(value as string, out date))
                {
                    calendar.SetDate(date);
                    timePicker.Value = date;
                }
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
        }

        /// <summary>
        /// Claims every key but Escape and Tab, so the arrow keys move through the calendar.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            Keys code = key & Keys.KeyCode;
            return code != Keys.Escape && code != Keys.Tab;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            EditingControlValueChanged = true;
            if (EditingControlDataGridView != null)
            {
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
        }
    }
}
