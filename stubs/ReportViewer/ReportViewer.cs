// Stand-in for Microsoft.Reporting.WebForms (Report Viewer), which no registry here serves and which
// is a renderer: only the members RptCardPrint uses. It writes the report's data as a plain HTML table.
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public enum ProcessingMode { Local, Remote }

    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable value) { Name = name; Value = value; }
        public string Name { get; set; }
        public DataTable Value { get; set; }
    }

    public class LocalReport
    {
        public string ReportPath { get; set; }
        public bool EnableExternalImages { get; set; }
        public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();
    }

    public class ReportViewer : WebControl
    {
        public ProcessingMode ProcessingMode { get; set; }
        public LocalReport LocalReport { get; } = new LocalReport();

        /// <summary>
        /// Writes each DataSet of the report file as a bare HTML table of its fields, and a DataSet
        /// with no matching source gives an empty table, unlike Report Viewer, which renders the
        /// report's own layout and reports a missing data source as an error.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            var report = XDocument.Load(LocalReport.ReportPath);
            foreach (var set in report.Descendants().Where(e => e.Name.LocalName == "DataSet"))
            {
                var fields = set.Descendants().Where(e => e.Name.LocalName == "DataField").Select(e => e.Value).ToList();
                var source = LocalReport.DataSources.FirstOrDefault(d => d.Name == (string)set.Attribute("Name"));
                writer.Write("<table border=\"1\"><tr>");
                foreach (var field in fields) writer.Write("<th>" + HttpUtility.HtmlEncode(field) + "</th>");
                writer.Write("</tr>");
                foreach (var row in source?.Value.Select() ?? new DataRow[0])
                {
                    writer.Write("<tr>");
                    foreach (var field in fields) writer.Write("<td>" + HttpUtility.HtmlEncode(row[field].ToString()) + "</td>");
                    writer.Write("</tr>");
                }
                writer.Write("</table>");
            }
        }
    }
}
