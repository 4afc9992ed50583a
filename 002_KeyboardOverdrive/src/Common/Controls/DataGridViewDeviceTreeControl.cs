/*
 * A TreeView hosted as a DataGridView editing control, for picking a device input, optionally with
 * a modifier combination, for a grid cell. PrepareEditingControlForEdit first rebuilds the tree
 * through SetupTree, which leaves out inputs already used in the same column or row. It then
 * selects the node that matches the cell's current text. The Text property turns the selection
 * into a cell string such as "Keyboard [Ctrl-A]" and parses such strings back. A node double-click
 * ends the edit so the grid reads Text back; the host grid must be a DataGridViewEx.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using KeyboardOverdrive.Common;
using Microsoft.VisualBasic;

namespace KeyboardOverdrive.Common.Controls
{
    public class DataGridViewDeviceTreeControl : TreeView, IDataGridViewEditingControl
    {
        /// <summary>
        /// The host grid, assigned through EditingControlDataGridView. Every tree build and
        /// duplicate check reads it, so it must be set before PrepareEditingControlForEdit runs.
        /// </summary>
        private DataGridViewEx dataGridViewControl;
        /// <summary>
        /// Starts false and becomes true on a node double-click; it is exposed through
        /// EditingControlValueChanged.
        /// </summary>
        private bool valueIsChanged = false;
        /// <summary>
        /// The row being edited, set by the grid through EditingControlRowIndex. The column scans
        /// skip this row, so the cell's own value never hides its own inputs.
        /// </summary>
        private int rowIndexNum = 0;

        public DataGridViewDeviceTreeControl()
            : base()
        {

        }

        public override string Text
        {
            // The result depends on the selected node's depth. A root node gives "Script" or
            // "Nothing", and any other root, such as a bare device, gives the empty string. A
            // device's input gives "Mouse [Left Button]".
            get
            {
                if (this.SelectedNode == null)
                {
                    return "";
                }

                if (this.SelectedNode.Parent == null)
                {
                    if(this.SelectedNode.Text.StartsWith("Script"))
                    {
                        return "Script";
                    }
                    else if(this.SelectedNode.Text.StartsWith("Nothing"))
                    {
                        return "Nothing";
                    }
                    else
                    {
                        return "";
                    }
                }
                else if (this.SelectedNode.Parent.Parent == null)
                {
                    // Depth two: the parent is the device and this node is the input.
                    return (this.SelectedNode.Parent.Text + " [" + this.SelectedNode.Text + "]");
                }
                else
                {
                    // Depth three: this node holds the modifier text and its parent the input, so
                    // modifier "Ctrl" under input "A" under "Keyboard" gives "Keyboard [Ctrl-A]".
                    return this.SelectedNode.Parent.Parent.Text + " [" + this.SelectedNode.Text + "-" + this.SelectedNode.Parent.Text + "]";
                }
            }
            set
            {
                // Null, strings without a bracket other than the Script and Nothing prefixes, and
                // any device, input or modifier that is not in the current tree all leave the
                // selection unchanged. Only nodes that survived SetupTree's filtering can be
                // selected.
                if (value != null && value.StartsWith("Script"))
                {
                    TreeNode node = GetNode(this.Nodes, "Script");
                    if (node != null)
                    {
                        this.SelectedNode = node;
                    }
                }
                else if (value != null && value.StartsWith("Nothing"))
                {
                    TreeNode node = GetNode(this.Nodes, "Nothing");
                    if (node != null)
                    {
                        this.SelectedNode = node;
                    }
                }
                else if (value != null && value.Contains("["))
                {
                    // The device is the text before the first bracket with all spaces removed, so
                    // "Keyboard [A]" yields "Keyboard".
                    string deviceID = value.Split('[')[0].Replace(" ", "");
                    // The input is the text after the first bracket with the closing bracket
                    // removed, so "Keyboard [Ctrl-A]" yields "Ctrl-A".
                    string input = value.Split('[')[1].Replace("]", "");
                    TreeNode deviceNode = GetNode(this.Nodes, deviceID);
                    if (deviceNode != null)
                    {
                        string modifiers = "";
                        if (input.Contains("-") && GetNode(deviceNode.Nodes, input) == null)
                        {
                            // Unless the whole text is an input of the device, like "POV Up-Left",
                            // the last dash-separated part is the input and the rest are the
                            // modifiers. "Ctrl-Alt-A" gives input "A" and modifiers "Ctrl-Alt".
                            string[] nodes = input.Split('-');
                            input = nodes[nodes.Length - 1];
                            for (int i = 0; i < nodes.Length - 1; i++)
                            {
                                modifiers = modifiers + nodes[i];
                                if (i < nodes.Length - 2)
                                {
                                    modifiers = modifiers + "-";
                                }
                            }
                        }

                        TreeNode inputNode = GetNode(deviceNode.Nodes, input);
                        if (inputNode != null)
                        {
                            // If the modifier node is missing, the code falls through and selects
                            // the bare input. So "Keyboard [Ctrl-A]" with Ctrl-A already taken
                            // elsewhere in the column selects "A".
                            if (!modifiers.Equals(""))
                            {
                                TreeNode modifierNode = GetNode(inputNode.Nodes, modifiers);
                                if (modifierNode != null)
                                {
                                    // Both ancestors are expanded so the selected modifier node is
                                    // visible.
                                    deviceNode.Expand();
                                    inputNode.Expand();
                                    this.SelectedNode = modifierNode;
                                    return;
                                }
                            }
                            deviceNode.Expand();
                            this.SelectedNode = inputNode;
                        }
                    }
                }
            }
        }

        public object EditingControlFormattedValue
        {
            get
            {
                return this.valueIsChanged.ToString();
            }
            set
            {
                // Values that are not strings are ignored; strings go through the Text parser.
                if (value is String)
                {
                    this.Text = value.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the cell string built by Text in every context. It is empty when nothing is
        /// selected or when a bare device node is selected.
        /// </summary>
        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return this.Text;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Only the font and colours are taken from the cell style.
            this.Font = dataGridViewCellStyle.Font;
            this.ForeColor = dataGridViewCellStyle.ForeColor;
            this.BackColor = dataGridViewCellStyle.BackColor;
        }

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndexNum;
            }
            set
            {
                rowIndexNum = value;
            }
        }

        /// <summary>
        /// Returning true for every key lets the tree handle navigation keys such as the arrows,
        /// instead of the grid moving to another cell.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAnalog)
        {
            DataGridViewEx dataGridView = this.dataGridViewControl;

            // Order matters here: the tree must be rebuilt before the cell value is applied,
            // because the Text setter can only select nodes that already exist. A null cell value
            // is ignored by the setter.
            this.SetupTree(dataGridView.UseAnalogDevices, dataGridView.UseDigitalDevices, dataGridView.HideGameControllerDevices);
            this.Text = (string)dataGridView[dataGridView.CurrentCell.ColumnIndex, dataGridView.CurrentCell.RowIndex].Value;

        }

        /// <summary>
        /// Decides whether an input is left out of the tree. If the current column has
        /// AllowDuplicateInputs, only the same row's other device-tree cells count. Otherwise an
        /// exact "Device [Input]" on another row of this column counts too. The column check is
        /// exact, so another row holding "Keyboard [Ctrl-A]" does not hide "A", but the row check
        /// does. The current column must be a DataGridViewDeviceTreeColumn, or the cast throws.
        /// </summary>
        private bool IsAlreadyMapped(string device, string input)
        {
            DataGridViewDeviceTreeColumn treeColumn = (DataGridViewDeviceTreeColumn)dataGridViewControl.Columns[dataGridViewControl.CurrentCell.ColumnIndex];
            if(treeColumn.AllowDuplicateInputs)
            {
                return IsMappedInRow(device, input);
            }

            DataGridViewEx dataGridView = this.dataGridViewControl;

            // Without an active editing control nothing counts as mapped, and the row check is
            // skipped as well.
            if (dataGridView.EditingControl == null)
            {
                return false;
            }

            string check = device + " [" + input + "]";
            int column = dataGridView.CurrentCell.ColumnIndex;

            for (int i = 0; i < dataGridView.Rows.Count; i++)
            {
                if (i != this.rowIndexNum)
                {
                    // A cell value that is not a string would make this cast throw; null values
                    // are skipped.
                    string value = (string)dataGridView.Rows[i].Cells[column].Value;
                    if (value != null && value.Equals(check))
                    {
                        return true;
                    }
                }
            }

            // After the column scan finds nothing, the other cells of this row still decide.
            return IsMappedInRow(device, input);
        }

        /// <summary>
        /// Checks one modifier combination of an input against other rows of the current column
        /// only. The check string is built as "Device [Modifiers-Input]", the same way the Text
        /// getter builds it. Cells elsewhere in the same row are not consulted.
        /// </summary>
        private bool IsChildAlreadyMapped(string device, string input, string modifiers)
        {
            DataGridViewEx dataGridView = this.dataGridViewControl;

            if (dataGridView.EditingControl == null)
            {
                return false;
            }

            string check = device + " [" + modifiers + "-" + input + "]";
            int column = dataGridView.CurrentCell.ColumnIndex;

            for (int i = 0; i < dataGridView.Rows.Count; i++)
            {
                if (i != this.rowIndexNum)
                {
                    string value = (string)dataGridView.Rows[i].Cells[column].Value;
                    if (value != null && value.Equals(check))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans the current row's other cells, but only those whose EditType is this control, so
        /// columns with other editors never block an input.
        /// </summary>
        private bool IsMappedInRow(string device, string input)
        {
            DataGridViewEx dataGridView = this.dataGridViewControl;
            int row = dataGridView.CurrentCell.RowIndex;
            int current = dataGridView.CurrentCell.ColumnIndex;
            for (int i = 0; i < dataGridView.Columns.Count; i++)
            {
                if (i != current)
                {
                    DataGridViewCell cell = dataGridView.Rows[row].Cells[i];
                    if (cell.EditType == typeof(Common.Controls.DataGridViewDeviceTreeControl))
                    {
                        string text = (string)cell.Value;
                        if (text != null)
                        {
                            // Everything before the first space is the device and the bracketed
                            // text holds the input, whole or after a modifier's dash. "Keyboard
                            // [Ctrl-A]" blocks "A" and "Controller [POV Up-Left]" blocks
                            // "POV Up-Left", so a modifier variant also blocks the bare input.
                            int ix = text.IndexOf(" ", 0);
                            // A value with no space, such as "Script" or "Nothing", has no device
                            // part and never matches.
                            if (ix != -1)
                            {
                                string columnDevice = text.Substring(0, ix);
                                string columnInput = text.Substring(ix).Replace("]", "").Replace("[", "").Trim();
                                if (columnDevice.Equals(device) && (columnInput.Equals(input) || columnInput.EndsWith("-" + input)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears and rebuilds the whole tree from the three flags. Each candidate input is added
        /// only when IsAlreadyMapped reports it free, so the result depends on the grid's current
        /// row and column. Root nodes go through AddNode and end up in alphabetical order; child
        /// nodes keep the order in which they are added.
        /// </summary>
        public void SetupTree(bool useAnalog, bool useDigital, bool hideGameController)
        {
            this.Nodes.Clear();

            TreeNode gameController = null;

            if (useDigital && !hideGameController)
            {
                // A ButtonCount of 0 is replaced by 32 and written back to the grid, so later
                // builds also see 32.
                if (this.dataGridViewControl.ButtonCount == 0)
                    this.dataGridViewControl.ButtonCount = 32;

                // Setup Game Controller Digital Controls
                gameController = AddNode(this.Nodes, "Controller");
                // Buttons are numbered from 1, so a count of 32 gives "Button 1" to "Button 32".
                for (int i = 0; i < this.dataGridViewControl.ButtonCount; i++)
                {
                    if (!IsAlreadyMapped("Controller", ("Button " + (i + 1))))
                    {
                        gameController.Nodes.Add("Button " + (i + 1));
                    }
                }
                if (!IsAlreadyMapped("Controller", "POV Up"))
                {
                    gameController.Nodes.Add("POV Up");
                }
                if (!IsAlreadyMapped("Controller", "POV Down"))
                {
                    gameController.Nodes.Add("POV Down");
                }
                if (!IsAlreadyMapped("Controller", "POV Left"))
                {
                    gameController.Nodes.Add("POV Left");
                }
                if (!IsAlreadyMapped("Controller", "POV Right"))
                {
                    gameController.Nodes.Add("POV Right");
                }
                if (!IsAlreadyMapped("Controller", "POV Up-Left"))
                {
                    gameController.Nodes.Add("POV Up-Left");
                }
                if (!IsAlreadyMapped("Controller", "POV Up-Right"))
                {
                    gameController.Nodes.Add("POV Up-Right");
                }
                if (!IsAlreadyMapped("Controller", "POV Down-Left"))
                {
                    gameController.Nodes.Add("POV Down-Left");
                }
                if (!IsAlreadyMapped("Controller", "POV Down-Right"))
                {
                    gameController.Nodes.Add("POV Down-Right");
                }
            }

            // Setup Analog Controls
            if (useAnalog)
            {
                // With the game controller hidden, the analog choices are the mouse axes instead
                // of the controller axes.
                if (hideGameController)
                {
                    // Setup Mouse Analog Controls
                    TreeNode mouse = AddNode(this.Nodes, "Mouse");
                    if (!IsAlreadyMapped("Mouse", "X Axis"))
                    {
                        mouse.Nodes.Add("X Axis");
                    }
                    if (!IsAlreadyMapped("Mouse", "Y Axis"))
                    {
                        mouse.Nodes.Add("Y Axis");
                    }
                }
                else
                {
                    // Reuses the Controller node from the digital block when there is one, so both
                    // kinds of input share a single root.
                    if (gameController == null)
                    {
                        gameController = AddNode(this.Nodes, "Controller");
                    }

                    if (!IsAlreadyMapped("Controller", "X Axis"))
                    {
                        gameController.Nodes.Add("X Axis");
                    }
                    if (!IsAlreadyMapped("Controller", "Y Axis"))
                    {
                        gameController.Nodes.Add("Y Axis");
                    }
                    if (!IsAlreadyMapped("Controller", "Z Axis"))
                    {
                        gameController.Nodes.Add("Z Axis");
                    }
                    if (!IsAlreadyMapped("Controller", "RX Axis"))
                    {
                        gameController.Nodes.Add("RX Axis");
                    }
                    if (!IsAlreadyMapped("Controller", "RY Axis"))
                    {
                        gameController.Nodes.Add("RY Axis");
                    }
                    if (!IsAlreadyMapped("Controller", "RZ Axis"))
                    {
                        gameController.Nodes.Add("RZ Axis");
                    }
                    if (!IsAlreadyMapped("Controller", "SliderA Axis"))
                    {
                        gameController.Nodes.Add("SliderA Axis");
                    }
                    if (!IsAlreadyMapped("Controller", "SliderB Axis"))
                    {
                        gameController.Nodes.Add("SliderB Axis");
                    }
                }
            }

            if (useDigital)
            {
                // Setup Keyboard
                TreeNode keyboard = AddNode(this.Nodes, "Keyboard");
                // Takes every name in the Keys enum. The filter below drops names ending in Mode,
                // names containing Button, IME names, the lock keys, the KeyCode and Modifiers
                // masks, None, every form of Shift, Control and Menu (Alt), and keys that are
                // already mapped.
                string[] keyNames = System.Enum.GetNames(typeof(Keys));

                foreach (string keyName in keyNames)
                {
                    if (!keyName.EndsWith("Mode") && !keyName.Contains("Button")
                        && !keyName.StartsWith("IME") && !keyName.StartsWith("Capital") 
                        && !keyName.StartsWith("CapsLock") && !keyName.StartsWith("Scroll") 
                        && !keyName.StartsWith("NumLock") && !keyName.Equals("KeyCode") 
                        && !keyName.Equals("Shift") && !keyName.Equals("Control") 
                        && !keyName.Equals("Alt") && !keyName.Equals("Modifiers") 
                        && !keyName.Equals("None") && !keyName.Contains("ShiftKey") 
                        && !keyName.Contains("ControlKey") && !keyName.Contains("Menu")
                        && !keyName.Contains("RMenu") && !keyName.Equals("Menu") 
                        && !IsAlreadyMapped("Keyboard", keyName))
                    {
                        // Each kept key gets its modifier combinations as children. AddModifiers
                        // reads the node's parent, so the node must already be attached, which
                        // Nodes.Add does.
                        AddModifiers(keyboard.Nodes.Add(keyName));
                    }
                }

                // Setup Mouse Buttons
                TreeNode mouse = AddNode(this.Nodes, "Mouse");
                // Mouse buttons get the same modifier children as the keyboard keys.
                if (!IsAlreadyMapped("Mouse", "Left Button"))
                {
                    AddModifiers(mouse.Nodes.Add("Left Button"));
                }
                if (!IsAlreadyMapped("Mouse", "Middle Button"))
                {
                    AddModifiers(mouse.Nodes.Add("Middle Button"));
                }
                if (!IsAlreadyMapped("Mouse", "Right Button"))
                {
                    AddModifiers(mouse.Nodes.Add("Right Button"));
                }

                // Inside this block useDigital is true, so Nothing is offered only when analog
                // inputs are turned off.
                if (!useAnalog || !useDigital)
                {
                    AddNode(this.Nodes, "Nothing");
                }

                DataGridViewEx dataGridView = this.dataGridViewControl;

                if (dataGridView.EditingControl != null)
                {
                    int column = dataGridView.CurrentCell.ColumnIndex;
                    // Script is offered only while editing, and only for the cell in column index
                    // 3.
                    if (column == 3)
                    {
                        AddNode(this.Nodes, "Script");
                    }
                }
            }

            // When there is a single root, it is expanded so its inputs show at once.
            if(this.Nodes.Count == 1)
            {
                this.Nodes[0].Expand();
            }
        }

        /// <summary>
        /// Inserts the new node before the first node whose text sorts after it, which keeps an
        /// already sorted collection sorted; equal texts go after existing ones. For example, with
        /// roots Controller and Mouse, adding Keyboard compares greater only against Mouse, so
        /// Keyboard lands at index 1.
        /// </summary>
        private TreeNode AddNode(TreeNodeCollection collection, string text)
        {
            TreeNode node = new TreeNode(text);
            if (collection.Count == 0)
            {
                collection.Add(node);
                return node;
            }
            for (int i = 0; i < collection.Count; i++)
            {
                if (String.Compare(collection[i].Text, text) > 0)
                {
                    collection.Insert(i, node);
                    return node;
                }
            }
            collection.Add(node);
            return node;
        }

        /// <summary>
        /// Adds up to 14 modifier-combination children to an input, skipping any combination
        /// already used with this input in another row of the column. A child's text is only the
        /// combination; the Text getter appends the input after a dash. So "Ctrl-Alt-WinSys" under
        /// "A" becomes "Keyboard [Ctrl-Alt-WinSys-A]", which the setter splits back at the last
        /// dash.
        /// </summary>
        private void AddModifiers(TreeNode child)
        {
            string deviceName = child.Parent.Text;
            string inputName = child.Text;
            bool skipAltCtrl = false;

            // For keyboard keys whose name contains Delete, the four combinations that hold both
            // Ctrl and Alt are left out.
            if (deviceName.Equals("Keyboard") && inputName.Contains("Delete"))
            {
                skipAltCtrl = true;
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Alt"))
            {
                child.Nodes.Add("Alt");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Alt-WinSys"))
            {
                child.Nodes.Add("Alt-WinSys");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Ctrl"))
            {
                child.Nodes.Add("Ctrl");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Ctrl-Alt") && !skipAltCtrl)
            {
                child.Nodes.Add("Ctrl-Alt");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Ctrl-WinSys"))
            {
                child.Nodes.Add("Ctrl-WinSys");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Ctrl-Alt-WinSys") && !skipAltCtrl)
            {
                child.Nodes.Add("Ctrl-Alt-WinSys");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift"))
            {
                child.Nodes.Add("Shift");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift-Alt"))
            {
                child.Nodes.Add("Shift-Alt");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift-Ctrl"))
            {
                child.Nodes.Add("Shift-Ctrl");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift-WinSys"))
            {
                child.Nodes.Add("Shift-WinSys");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift-Alt-WinSys"))
            {
                child.Nodes.Add("Shift-Alt-WinSys");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift-Ctrl-Alt") && !skipAltCtrl)
            {
                child.Nodes.Add("Shift-Ctrl-Alt");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift-Ctrl-WinSys"))
            {
                child.Nodes.Add("Shift-Ctrl-WinSys");
            }

            if (!IsChildAlreadyMapped(deviceName, inputName, "Shift-Ctrl-Alt-WinSys") && !skipAltCtrl)
            {
                child.Nodes.Add("Shift-Ctrl-Alt-WinSys");
            }
        }

        #region Overrides

        #region IDataGridViewEditingControl Members

        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                // The editing control keeps its position and size when the value changes.
                return false;
            }
        }

        public DataGridView EditingControlDataGridView
        {
            get
            {
                return this.dataGridViewControl;
            }
            set
            {
                // The grid assigns itself here; the cast throws unless the host grid is a
                // DataGridViewEx.
                this.dataGridViewControl = (DataGridViewEx)value;
            }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return valueIsChanged;
            }
            set
            {
                valueIsChanged = value;
            }
        }

        public Cursor EditingPanelCursor
        {
            get
            {
                return base.Cursor;
            }
        }

        #endregion

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            // A double-click commits the edit: it marks the value changed, flags the cell dirty,
            // then ends the edit. The grid then reads the selection back through
            // GetEditingControlFormattedValue.
            this.valueIsChanged = true;
            this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
            this.EditingControlDataGridView.EndEdit();
        }

        #endregion

        /// <summary>
        /// Gets a specific node by searching a TreeNodeCollection
        /// </summary>
        /// <param name="collection">the collection in which we want to look</param>
        /// <param name="nodeText">the text of the node to look for</param>
        /// <returns>The TreeNode we were searching, or null if not found</returns>
        public TreeNode GetNode(TreeNodeCollection collection, string nodeText)
        {
            // Searches only the direct children of the collection, using an exact, case-sensitive
            // match, and returns the first hit.
            foreach (TreeNode node in collection)
            {
                if (node.Text.Equals(nodeText))
                {
                    return node;
                }
            }
            return null;
        }
    }
}
