// Stand-in for the report viewer control (Microsoft.Reporting.WinForms), which no package serves
// here. It loads the embedded RDLC layout, refuses a data set that has no data source as the real
// viewer does, and shows the layout's text boxes as labels and each table's rows under its
// field names in a grid. No charts, paging, zoom or printing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode { Normal, PrintLayout }

    public enum ZoomMode { FullPage, PageWidth, Percent }

    public class ReportDataSource
    {
        public ReportDataSource() { }

        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class LocalReport
    {
        private string m_resource;
        private Assembly m_assembly;

        public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();

        /// <summary>
        /// The layout's resource name in the assembly whose code sets it.
        /// </summary>
        public string ReportEmbeddedResource
        {
            get { return m_resource; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_resource = value;
                m_assembly = Assembly.GetCallingAssembly();
            }
        }

        internal XDocument LoadDefinition()
        {
            using (var stream = m_assembly == null ? null : m_assembly.GetManifestResourceStream(m_resource))
            {
                if (stream == null)
                    throw new InvalidOperationException("The report definition for report '" + m_resource + "' has not been specified.");
                return XDocument.Load(stream);
            }
        }
    }

    public class ReportViewer : UserControl
    {
        private readonly LocalReport m_report = new LocalReport();

        public LocalReport LocalReport { get { return m_report; } }
        /// <summary>
        /// These settings are only stored in this stub; in the real viewer they set the zoom and
        /// which toolbar parts show.
        /// </summary>
        public ZoomMode ZoomMode { get; set; }
        public int ZoomPercent { get; set; }
        public bool ShowBackButton { get; set; }
        public bool ShowContextMenu { get; set; }
        public bool ShowCredentialPrompts { get; set; }
        public bool ShowDocumentMapButton { get; set; }
        public bool ShowFindControls { get; set; }
        public bool ShowPageNavigationControls { get; set; }
        public bool ShowPromptAreaButton { get; set; }
        public bool ShowStopButton { get; set; }
        public bool ShowZoomControl { get; set; }

        /// <summary>
        /// Does nothing in this stub; the real viewer switches between the normal view and the
        /// print layout view.
        /// </summary>
        public void SetDisplayMode(DisplayMode mode) { }

        /// <summary>
        /// Renders the report again from the layout and the current data.
        /// </summary>
        public void RefreshReport()
        {
            Controls.Clear();
            var body = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            try
            {
                Render(m_report.LoadDefinition(), body);
            }
            catch (Exception ex)
            {
                body.Controls.Clear();
                body.Controls.Add(new Label { AutoSize = true, Text = "An error occurred during local report processing.\n" + ex.Message });
            }
            Controls.Add(body);
        }

        private void Render(XDocument rdl, FlowLayoutPanel body)
        {
            var sets = new Dictionary<string, DataTable>();
            foreach (XElement set in Elements(rdl.Root, "DataSet"))
            {
                string name = (string)set.Attribute("Name");
                ReportDataSource source = m_report.DataSources.FirstOrDefault(s => s.Name == name);
                if (source == null)
                    throw new InvalidOperationException("A data source instance has not been supplied for the data source '" + name + "'.");
                sets[name] = Rows(source.Value, Elements(set, "Field").ToList());
            }
            foreach (XElement item in Elements(rdl.Root, "Body").Single().Descendants())
            {
                // Each Tablix becomes a plain grid of all the set's fields, without the layout's
                // columns, grouping or filters, which the real viewer applies.
                if (item.Name.LocalName == "Tablix")
                {
                    var grid = new DataGridView { ReadOnly = true, AllowUserToAddRows = false, Width = 700, Height = 400 };
                    grid.DataSource = sets[(string)Elements(item, "DataSetName").First()];
                    body.Controls.Add(grid);
                }
                else if (item.Name.LocalName == "Textbox" && !item.Ancestors().Any(a => a.Name.LocalName == "Tablix"))
                {
                    string text = string.Concat(Elements(item, "Value").Select(v => Evaluate(v.Value, sets)));
                    body.Controls.Add(new Label { AutoSize = true, Text = text });
                }
            }
        }

        /// <summary>
        /// The data set's rows, one column per field, read from the source by the field's DataField.
        /// </summary>
        private static DataTable Rows(object value, List<XElement> fields)
        {
            var table = new DataTable();
            foreach (XElement field in fields)
                table.Columns.Add((string)field.Attribute("Name"));
            IEnumerable items = value is DataTable ? ((DataTable)value).DefaultView : (IEnumerable)value;
            foreach (object item in items)
            {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(item);
                table.Rows.Add(fields.Select(f => (object)Convert.ToString(props[Elements(f, "DataField").First().Value].GetValue(item))).ToArray());
            }
            return table;
        }

        /// <summary>
        /// A text box value: plain text, or an expression joining quoted strings and
        /// First(Fields!name.Value, "dataset") with &amp;.
        /// </summary>
        private static string Evaluate(string expr, Dictionary<string, DataTable> sets)
        {
            // Only quoted strings and First(Fields!x.Value, "set") are read; any other part of an
            // expression is dropped in this stub, whereas the real viewer evaluates the whole
            // expression.
            if (!expr.StartsWith("="))
                return expr;
            var sb = new StringBuilder();
            foreach (Match m in Regex.Matches(expr, "First\\(Fields!(\\w+)\\.Value\\s*,\\s*\"(\\w+)\"\\)|\"([^\"]*)\""))
            {
                if (m.Groups[3].Success)
                    sb.Append(m.Groups[3].Value);
                else if (sets[m.Groups[2].Value].Rows.Count > 0)
                    sb.Append(sets[m.Groups[2].Value].Rows[0][m.Groups[1].Value]);
            }
            return sb.ToString();
        }

        private static IEnumerable<XElement> Elements(XElement parent, string name)
        {
            return parent.Descendants().Where(e => e.Name.LocalName == name);
        }
    }
}
