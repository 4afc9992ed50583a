/*
 * Tests DataGridViewDeviceTreeControl through a real grid. Grid builds and shows a form with tree
 * columns, Edit opens a cell's editor the way the grid does, and Node walks the open tree by node
 * texts. The tests check which inputs the tree offers, given the grid's device flags, the column's
 * AllowDuplicateInputs and the values held in other cells. They also check how cell text maps to
 * the selected node and how a selection or a double-click is committed. The tests share WinForms
 * state, so the assembly attribute turns off parallel test runs.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KeyboardOverdrive;
using KeyboardOverdrive.Common.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class DeviceTreeTests
    {
        /// <summary>
        /// A shown form holding a digital grid of tree columns, one row a value array.
        /// </summary>
        private static DataGridViewEx Grid(Form form, int columns, params object[][] rows)
        {
            // Only the digital flag is on, so the trees offer no controller axes, and they do
            // offer a Nothing entry.
            DataGridViewEx grid = new DataGridViewEx { Dock = DockStyle.Fill, UseDigitalDevices = true };
            for (int i = 0; i < columns; i++)
            {
                grid.Columns.Add(new DataGridViewDeviceTreeColumn());
            }
            foreach (object[] row in rows)
            {
                grid.Rows.Add(row);
            }
            form.Controls.Add(grid);
            // Showing the form creates the grid's handle before any edit begins.
            form.Show();
            return grid;
        }

        /// <summary>
        /// Edits a cell as the grid does, ending any edit before, and returns the tree that opens.
        /// </summary>
        private static DataGridViewDeviceTreeControl Edit(DataGridViewEx grid, int column, int row)
        {
            // CancelEdit ends any open edit without keeping its changes, so a tree left open by an
            // earlier call does not write its selection into a cell.
            grid.CancelEdit();
            grid.EndEdit();
            grid.CurrentCell = grid[column, row];
            // BeginEdit returns false when the cell cannot enter edit mode, and the test then
            // fails here rather than later on a null tree.
            Assert.True(grid.BeginEdit(true));
            return Assert.IsType<DataGridViewDeviceTreeControl>(grid.EditingControl);
        }

        private static TreeNode Node(DataGridViewDeviceTreeControl tree, params string[] path)
        {
            TreeNode node = null;
            foreach (string text in path)
            {
                // Each text is looked up among the children of the node found so far, starting at
                // the roots; Keyboard, C, Ctrl finds Ctrl under C under Keyboard.
                node = tree.GetNode(node == null ? tree.Nodes : node.Nodes, text);
                if (node == null)
                {
                    // A missing step gives null, which the tests use to assert that an input is
                    // not offered.
                    return null;
                }
            }
            return node;
        }

        [Fact]
        public void EditingATreeCellOffersFreeInputsAndCommitsTheSelectedNode()
        {
            using (Form form = new Form())
            {
                // Row 0 holds Keyboard [A], so editing row 1 of the same column must not offer A.
                DataGridViewEx grid = Grid(form, 1, new object[] { "Keyboard [A]" }, new object[] { null });

                DataGridViewDeviceTreeControl tree = Edit(grid, 0, 1);
                Assert.Null(Node(tree, "Keyboard", "A"));
                // Choosing Ctrl under C commits as Keyboard [Ctrl-C], with the modifier before the
                // key and joined to it by a dash.
                tree.SelectedNode = Node(tree, "Keyboard", "C", "Ctrl");
                Assert.True(grid.EndEdit());

                Assert.Equal("Keyboard [Ctrl-C]", grid[0, 1].Value);
                // Ending the edit hides the tree through the cell's DetachEditingControl.
                Assert.False(tree.Visible);
            }
        }

        [Fact]
        public void TheMainWindowsTreeCellAtColumnThreeOffersScript()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                // Single fails unless MainForm holds exactly one DataGridViewEx among its direct
                // controls.
                DataGridViewEx grid = form.Controls.OfType<DataGridViewEx>().Single();

                Assert.NotNull(Node(Edit(grid, 3, 0), "Script"));
            }
        }

        [Fact]
        public void InputsUsedInTheColumnOrTheRowAreLeftOut()
        {
            using (Form form = new Form())
            {
                // Row 0 is edited at column 0. Up-Left and Ctrl-C are used in column 0's other
                // rows, and B and Down-Right in row 0's other cells. Up-Right sits in row 3,
                // column 1, in neither this row nor this column, so it stays offered.
                DataGridViewEx grid = Grid(form, 3,
                    new object[] { "Keyboard [A]", "Keyboard [Ctrl-B]", "Controller [POV Down-Right]" },
                    new object[] { "Controller [POV Up-Left]" },
                    new object[] { "Keyboard [Ctrl-C]" },
                    new object[] { null, "Controller [POV Up-Right]" });

                DataGridViewDeviceTreeControl tree = Edit(grid, 0, 0);
                Assert.NotNull(Node(tree, "Keyboard", "A"));
                Assert.Null(Node(tree, "Controller", "POV Up-Left"));
                Assert.Null(Node(tree, "Keyboard", "B"));
                Assert.Null(Node(tree, "Controller", "POV Down-Right"));
                Assert.NotNull(Node(tree, "Controller", "POV Up-Right"));
                // Ctrl-C takes out only the Ctrl node under C, and Alt under C stays.
                Assert.Null(Node(tree, "Keyboard", "C", "Ctrl"));
                Assert.NotNull(Node(tree, "Keyboard", "C", "Alt"));

                ((DataGridViewDeviceTreeColumn)grid.Columns[0]).AllowDuplicateInputs = true;
                tree = Edit(grid, 0, 0);
                Assert.NotNull(Node(tree, "Controller", "POV Up-Left"));
                Assert.Null(Node(tree, "Keyboard", "B"));
                Assert.Null(Node(tree, "Controller", "POV Down-Right"));
            }
        }

        [Fact]
        public void TheTreeOffersWhatTheGridAndColumnAskFor()
        {
            using (Form form = new Form())
            {
                DataGridViewEx grid = Grid(form, 4, new object[] { null });

                DataGridViewDeviceTreeControl tree = Edit(grid, 0, 0);
                // A and Left Button each carry 14 modifier children, while Delete carries only the
                // 10 listed, so the combinations offered depend on the input.
                Assert.Equal(14, Node(tree, "Keyboard", "A").Nodes.Count);
                Assert.Equal(14, Node(tree, "Mouse", "Left Button").Nodes.Count);
                Assert.Equal(new[] { "Alt", "Alt-WinSys", "Ctrl", "Ctrl-WinSys", "Shift", "Shift-Alt", "Shift-Ctrl", "Shift-WinSys", "Shift-Alt-WinSys", "Shift-Ctrl-WinSys" },
                    Node(tree, "Keyboard", "Delete").Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Null(Node(tree, "Script"));
                Assert.NotNull(Node(tree, "Nothing"));
                // Building the first tree sets ButtonCount from 0 to 32, which makes Button 32 the
                // last controller button offered.
                Assert.Equal(32, grid.ButtonCount);
                Assert.NotNull(Node(tree, "Controller", "Button 32"));
                Assert.Null(Node(tree, "Controller", "Button 33"));
                Assert.Null(Node(tree, "Controller", "X Axis"));

                // Column 3 offers Script where column 0 does not.
                Assert.NotNull(Node(Edit(grid, 3, 0), "Script"));

                // Turning analog on adds the controller axes and removes Nothing.
                grid.UseAnalogDevices = true;
                tree = Edit(grid, 0, 0);
                Assert.NotNull(Node(tree, "Controller", "X Axis"));
                Assert.Null(Node(tree, "Nothing"));

                grid.UseDigitalDevices = false;
                grid.HideGameControllerDevices = true;
                // With only analog inputs and game controllers hidden, the tree holds just Mouse
                // with its two axes, already expanded.
                tree = Edit(grid, 0, 0);
                Assert.Equal(new[] { "Mouse" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "X Axis", "Y Axis" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.True(tree.Nodes[0].IsExpanded);
            }
        }

        [Fact]
        public void TheTextMapsToTheSelectedNodeBothWays()
        {
            using (Form form = new Form())
            {
                DataGridViewEx grid = Grid(form, 4,
                    new object[] { null, null, null, "Keyboard [Ctrl-Alt-A]" },
                    new object[] { null, null, null, "Controller [POV Up-Left]" },
                    new object[] { "Keyboard [Ctrl-A]" },
                    new object[] { "Keyboard [Ctrl-A]" });

                // Keyboard [Ctrl-Alt-A] selects the Ctrl-Alt node under A: the part inside the
                // brackets before the key name becomes the modifier node's text.
                DataGridViewDeviceTreeControl tree = Edit(grid, 3, 0);
                Assert.Equal("Ctrl-Alt", tree.SelectedNode.Text);
                Assert.Same(Node(tree, "Keyboard", "A", "Ctrl-Alt"), tree.SelectedNode);
                tree.SelectedNode = Node(tree, "Keyboard", "A");
                Assert.Equal("Keyboard [A]", tree.Text);
                tree.SelectedNode = Node(tree, "Script");
                Assert.Equal("Script", tree.Text);
                tree.SelectedNode = Node(tree, "Nothing");
                Assert.Equal("Nothing", tree.Text);
                // Selecting a device node with no input under it gives empty text.
                tree.SelectedNode = Node(tree, "Keyboard");
                Assert.Equal("", tree.Text);

                tree = Edit(grid, 3, 1);
                Assert.Equal("POV Up-Left", tree.SelectedNode.Text);
                Assert.Same(Node(tree, "Controller", "POV Up-Left"), tree.SelectedNode);
                Assert.True(grid.EndEdit());
                // Committing without a change writes the same text back to the cell.
                Assert.Equal("Controller [POV Up-Left]", grid[3, 1].Value);

                // Ctrl under A is used in the other row, so the cell's text selects A itself.
                tree = Edit(grid, 0, 3);
                Assert.Equal("A", tree.SelectedNode.Text);
                Assert.Same(Node(tree, "Keyboard", "A"), tree.SelectedNode);
            }
        }

        [Fact]
        public void ADoubleClickOnANodeCommitsIt()
        {
            using (Form form = new Form())
            {
                DataGridViewEx grid = Grid(form, 1, new object[] { null });
                DataGridViewDeviceTreeControl tree = Edit(grid, 0, 0);
                TreeNode node = Node(tree, "Mouse", "Right Button", "Shift");
                tree.SelectedNode = node;

                // The handler is protected, so it is called through reflection with a left-button
                // double-click on the selected node.
                typeof(DataGridViewDeviceTreeControl).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) });

                // The double-click leaves edit mode and commits Shift under Right Button as Mouse
                // [Shift-Right Button].
                Assert.False(grid.IsCurrentCellInEditMode);
                Assert.Equal("Mouse [Shift-Right Button]", grid[0, 0].Value);
            }
        }
    }
}
