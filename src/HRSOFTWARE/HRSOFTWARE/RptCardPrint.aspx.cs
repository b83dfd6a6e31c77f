/*
 * Shows a card report for the employee code given in the query string. On the first load it runs a
 * stored procedure and feeds the first result table to a local RDLC report in the viewer.
 * Postbacks skip this, so the data loads once per visit.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using Microsoft.Reporting.WebForms;

namespace HRSoftware
{
    public class RptCardPrint : Page
    {
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected ReportViewer ReportViewer2;

        SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString());
        protected void Page_Load(object sender, EventArgs e)
        {
           
            if (!IsPostBack)
            {
                BindReport();
            }
        }
        private void BindReport()
        {
            try
            {

                // Null when the key is absent from the query string.
                string empcode = Request.QueryString["YourDataKey"];



                ReportViewer2.ProcessingMode = ProcessingMode.Local;
                ReportViewer2.LocalReport.ReportPath = Server.MapPath("~/Report/CardPrint.rdlc");
                ReportViewer2.LocalReport.EnableExternalImages = true;

               
                SqlDataAdapter sda = new SqlDataAdapter("ZENMETROSpcardprint", con);

                sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                sda.SelectCommand.Parameters.AddWithValue("@empcode", empcode);
                DataSet ds = new DataSet();
                // Fill opens the closed connection itself and closes it again afterwards.
                sda.Fill(ds, "ZENMETROSpcardprint");

                // The name must match the dataset name inside the RDLC file, and only the first
                // returned table is used.
                ReportDataSource rds = new ReportDataSource("CardDataSet", ds.Tables[0]);

                ReportViewer2.Width = 600;
                ReportViewer2.Height = 1200;

                // Clearing first keeps a repeated bind from leaving two data sources attached.
                ReportViewer2.LocalReport.DataSources.Clear();
                ReportViewer2.LocalReport.DataSources.Add(rds);
                
                
            }
            catch (Exception ex)
            {
               
            }
        }

    }
}
