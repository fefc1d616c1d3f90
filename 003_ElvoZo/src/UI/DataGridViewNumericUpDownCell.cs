/*
 * The grid keeps the cell's value as text and asks EditType for the control to edit it with.
 * InitializeEditingControl copies the cell's limits into that control and then hands it the cell's
 * text. The setter parses the text and holds it inside the range. Each change of Value marks the
 * grid's current cell dirty, and the grid reads the text back through
 * EditingControlFormattedValue.
 */
using System;
using System.Windows.Forms;

namespace ElvoZo.UI {
    /// <summary>
    /// A text cell edited with a NumericUpDown held to DecimalPlaces, Increment, Minimum and
    /// Maximum. Its value stays text in the current culture, e.g. "4,5".
    /// </summary>
    public class DataGridViewNumericUpDownCell : DataGridViewTextBoxCell {
        public int DecimalPlaces { get; set; }
        public decimal Increment { get; set; }
        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; }

        /// <summary>
        /// The grid creates and reuses a control of this type whenever one of these cells goes into
        /// edit mode.
        /// </summary>
        public override Type EditType {
            get { return typeof(NumericUpDownEditingControl); }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle) {
            // The text cell's own setup expects a TextBox, so it is left out.
            var c = (NumericUpDownEditingControl)DataGridView.EditingControl;
            c.DecimalPlaces = DecimalPlaces;
            c.Increment = Increment;
            c.Minimum = Minimum;
            c.Maximum = Maximum;
            // The limits are set before the value, so the clamp in the setter uses this cell's
            // range and not the last edited cell's; with Minimum 0 and Maximum 10, the text "12"
            // becomes 10.
            c.EditingControlFormattedValue = initialFormattedValue;
        }
    }

    class NumericUpDownEditingControl : NumericUpDown, IDataGridViewEditingControl {
        public DataGridView EditingControlDataGridView { get; set; }
        public int EditingControlRowIndex { get; set; }
        public bool EditingControlValueChanged { get; set; }

        public object EditingControlFormattedValue {
            // DecimalPlaces 1 gives the format "F1", so a Value of 4.5 becomes "4,5" or "4.5" by
            // the current culture, the same culture TryParse reads it back with.
            get { return Value.ToString("F" + DecimalPlaces); }
            set {
                // A value that isn't a string becomes null through "as", which TryParse rejects,
                // so it also starts at Minimum.
                decimal v;
                // Text outside the range is held to it; text that isn't a number starts at Minimum.
                Value = decimal.TryParse(value as string, out v) ? Math.Max(Minimum, Math.Min(Maximum, v)) : Minimum;
            }
        }

        public Cursor EditingPanelCursor {
            get { return Cursor; }
        }

        public bool RepositionEditingControlOnValueChange {
            get { return false; }
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle) {
            Font = dataGridViewCellStyle.Font;
        }

        /// <summary>
        /// The arrows step the number and Home and End move in its text, so the control keeps them;
        /// any other key goes to the grid only if the grid wants it.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey) {
            switch (keyData & Keys.KeyCode) {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Home: case Keys.End:
                    return true;
            }
            return !dataGridViewWantsInputKey;
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context) {
            return EditingControlFormattedValue;
        }

        public void PrepareEditingControlForEdit(bool selectAll) {
            // Selecting the whole text lets the first key typed replace the number.
            if (selectAll) Select(0, Text.Length);
        }

        protected override void OnValueChanged(EventArgs e) {
            base.OnValueChanged(e);
            // Marking the current cell dirty tells the grid an edit is pending; the null check
            // covers a change made before the grid has set itself on the control.
            EditingControlValueChanged = true;
            if (EditingControlDataGridView != null) EditingControlDataGridView.NotifyCurrentCellDirty(true);
        }
    }
}
