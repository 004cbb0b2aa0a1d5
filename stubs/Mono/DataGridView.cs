// Stand-in for the parts of .NET's DataGridView that Mono's lacks, compiled into the program on
// non-Windows builds, where this source type wins over Mono's (CS0436). On a grid bound to a
// list, .NET ends the row's edit when the current cell is cleared, and removing a row through
// Rows removes it from the list; Mono's grid does neither.
extern alias swf;
using System.ComponentModel;

namespace System.Windows.Forms
{
    public class DataGridView : swf::System.Windows.Forms.DataGridView
    {
        public new swf::System.Windows.Forms.DataGridViewCell CurrentCell
        {
            get { return base.CurrentCell; }
            set
            {
                if (value == null && DataSource != null)
                    BindingContext[DataSource, DataMember].EndCurrentEdit();
                base.CurrentCell = value;
            }
        }

        protected override swf::System.Windows.Forms.DataGridViewRowCollection CreateRowsInstance()
        {
            return new BoundRows(this);
        }

        private class BoundRows : swf::System.Windows.Forms.DataGridViewRowCollection
        {
            private readonly DataGridView m_grid;

            public BoundRows(DataGridView grid) : base(grid) { m_grid = grid; }

            /// <summary>
            /// The list removes the row, and the grid follows its change.
            /// </summary>
            public override void RemoveAt(int index)
            {
                if (m_grid.DataSource == null)
                    base.RemoveAt(index);
                else
                    ((swf::System.Windows.Forms.CurrencyManager)m_grid.BindingContext[m_grid.DataSource, m_grid.DataMember]).RemoveAt(index);
            }
        }
    }
}
