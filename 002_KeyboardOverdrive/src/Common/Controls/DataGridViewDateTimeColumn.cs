/*
 * Grid column that uses a DataGridViewDateTimeCell as the template for its cells.
 */
namespace KeyboardOverdrive.Common.Controls
{
    public class DataGridViewDateTimeColumn : System.Windows.Forms.DataGridViewColumn
    {
        public DataGridViewDateTimeColumn() : base(new DataGridViewDateTimeCell())
        {
            
        }
    }
}
