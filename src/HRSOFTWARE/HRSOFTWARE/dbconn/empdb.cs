/*
 * Reads and writes meal cards and punches, opening a new SqlConnection from "ITDBEntities" in each
 * method and mapping rows into dashboardmodel objects. DNBMst holds the card master rows, keyed
 * for lookups by empcode, and DNBTRAN holds punch rows. Writes go through the sp_addedit_DNBMst
 * procedure or parameterized inserts. Most columns are read with ToString, so a DBNull becomes an
 * empty string. trnno, EmpCnt and Dt go through Convert instead and throw InvalidCastException on
 * DBNull.
 */
using HRSoftware.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Configuration;
using System.Web.UI.WebControls;
using System.Web.Mvc;
using System.Data;

namespace HRSoftware.dbconn
{
    public class EmpDb 
    {
        
        /// <summary>
        /// Returns one model per row of SP_VWDNBMST, in the procedure's order. Dates and meal flags
        /// stay as the text ToString produces.
        /// </summary>
        public IEnumerable<dashboardmodel> GetFormList()
        {
            List<dashboardmodel> dnblst = new List<dashboardmodel>();
            
                using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
                {
                SqlCommand cmd = new SqlCommand("SP_VWDNBMST", dbcon);
                cmd.CommandType = CommandType.StoredProcedure;
                    dbcon.Open();
                    SqlDataReader sdr = cmd.ExecuteReader();
                    while (sdr.Read())
                    {
                        dashboardmodel item = new dashboardmodel();
                        item.trnno = Convert.ToInt32(sdr["trnno"]);
                        item.empcode = sdr["empcode"].ToString();
                        item.empname = sdr["name"].ToString();
                        item.designation = sdr["design"].ToString();
                        item.department = sdr["department"].ToString();
                        item.fromdt = sdr["fromdt"].ToString();
                        item.todt = sdr["todt"].ToString();
                        item.breakfast = sdr["bf"].ToString();
                        item.lunch = sdr["lunch"].ToString();
                        item.dinner = sdr["dinner"].ToString();
                        item.sts = sdr["sts"].ToString();
                        dnblst.Add(item);
                    }
                    dbcon.Close();
                }
                return dnblst;            
        }

        /// <summary>
        /// Runs sp_addedit_DNBMst with every card field, then reuses the same command on the
        /// still-open connection for a count query. The count is written into card.trnno and also
        /// returned.
        /// </summary>
        public int CreateEditCard(dashboardmodel card)
        {
            {
                using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
                {
                    SqlCommand cmd = new SqlCommand("sp_addedit_DNBMst", dbcon);                    
                    string strQuery = "select count(*) from asset..DNBMst where trnno  = '" + card.trnno + "' ";                    
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@trnno", card.trnno);
                    cmd.Parameters.AddWithValue("@empcode", card.empcode);
                    cmd.Parameters.AddWithValue("@name", card.empname);
                    cmd.Parameters.AddWithValue("@design", card.designation);
                    cmd.Parameters.AddWithValue("@department", card.department);
                    cmd.Parameters.AddWithValue("@fromdt", card.fromdt);
                    cmd.Parameters.AddWithValue("@todt", card.todt);
                    cmd.Parameters.AddWithValue("@bf", card.breakfast);
                    cmd.Parameters.AddWithValue("@lunch", card.lunch);
                    cmd.Parameters.AddWithValue("@dinner", card.dinner);
                    cmd.Parameters.AddWithValue("@crtid", card.crtid);
                    cmd.Parameters.AddWithValue("@updtid", card.updtid);
                    cmd.Parameters.AddWithValue("@sts", card.sts);
                    cmd.Parameters.AddWithValue("@imgpth", card.imgpth);
                    dbcon.Open();
                    cmd.ExecuteNonQuery();
                    // The command is reused, so it is switched to Text and its parameters are
                    // cleared. Otherwise the fourteen procedure parameters would be sent along
                    // with the count query.
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = strQuery;
                    cmd.Parameters.Clear();
                    // count(*) always yields one value; it is parsed through its string form.
                    int trnnoid = int.Parse(cmd.ExecuteScalar().ToString());
                    dbcon.Close();
                    card.trnno = trnnoid;
                    return trnnoid;
                }
            }

        }

        /// <summary>
        /// count(*) always returns exactly one row, so empcnt is set on every call. A null id is
        /// searched as "".
        /// </summary>
        public dashboardmodel CheckDupEmpCode(string id)
        {
            dashboardmodel items = new dashboardmodel();
            using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
            {
                string strQuery = " select count(*) as EmpCnt from asset..DNBMst where empcode   = @empcode";
                using (SqlCommand cmd = new SqlCommand(strQuery))
                {
                    cmd.Parameters.AddWithValue("@empcode", id ?? "");
                    cmd.Connection = dbcon;
                    dbcon.Open();
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            items.empcnt = Convert.ToInt32(rdr["EmpCnt"]);                            
                        }

                        dbcon.Close();
                    }
                    return items;
                }
            }


        }

        /// <summary>
        /// Only the first matching row is read. When nothing matches, the returned model keeps its
        /// default null fields.
        /// </summary>
        public dashboardmodel GetBarCodeDtl(string id)
        {
            dashboardmodel items = new dashboardmodel();
            using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
            {
                string strQuery = "select empcode,name,todt,bf,lunch,dinner";
                // The table is named without the asset.. prefix, so it resolves in the
                // connection's default database.
                strQuery = strQuery + " from DNBMst";
                strQuery = strQuery + " where empcode = @empcode";
                using (SqlCommand cmd = new SqlCommand(strQuery))
                {
                    cmd.Parameters.AddWithValue("@empcode", id ?? "");
                    cmd.Connection = dbcon;
                    dbcon.Open();
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            items.empcode = rdr["empcode"].ToString();
                            items.empname = rdr["name"].ToString();
                            items.breakfast = rdr["bf"].ToString();
                            items.lunch = rdr["lunch"].ToString();
                            items.dinner = rdr["dinner"].ToString();

                        }

                        dbcon.Close();
                    }
                    return items;
                }
            }


        }


        /// <summary>
        /// punchdt, crtdt and updtdt all take getdate() on the database server, so the punch time
        /// is the moment the insert runs. Null fields are replaced with "" before they are sent.
        /// </summary>
        public int AddBarcodePunch(dashboardmodel punch)
        {
            using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
            {

                int cnt = 0;

                string strQuery = " insert into asset..DNBTRAN (empno,typ,punchdt,crtdt,crtid,updtdt,updtid) ";
                    strQuery = strQuery + " VALUES";
                    strQuery = strQuery + " (@empno,@typ,getdate(),getdate(),@crtid,getdate(),@updtid)";
                
                using (SqlCommand cmd = new SqlCommand(strQuery))
                    {
                        cmd.Parameters.AddWithValue("@empno", punch.empcode ?? "");
                        cmd.Parameters.AddWithValue("@typ", punch.typ ?? "");
                        cmd.Parameters.AddWithValue("@crtid", punch.crtid ?? "");
                        cmd.Parameters.AddWithValue("@updtid", punch.updtid ?? "");
                        cmd.Connection = dbcon;
                        dbcon.Open();
                        cmd.ExecuteNonQuery();
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = strQuery;
                        cmd.Parameters.Clear();
                        dbcon.Close();
                        return cnt;
                    }
            }
        }

        /// <summary>
        /// Each row becomes one model, with the type's display name placed in typ. Dt goes through
        /// Convert.ToDateTime, so a null date throws.
        /// </summary>
        public IEnumerable<dashboardmodel> GetPuncInformation(string empno)
        {
            List<dashboardmodel> dnblst = new List<dashboardmodel>();

            using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
            {
                SqlCommand cmd = new SqlCommand("DNBEMPDTL", dbcon);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@empno", empno);
                dbcon.Open();
                SqlDataReader sdr = cmd.ExecuteReader();

                while (sdr.Read())
                {
                    dashboardmodel item = new dashboardmodel();
                    item.empcode = sdr["empno"].ToString();
                    item.empname = sdr["name"].ToString();
                    item.designation = sdr["design"].ToString();
                    item.department = sdr["department"].ToString();
                    item.punchdt = Convert.ToDateTime(sdr["Dt"]);
                    item.typ = sdr["TypName"].ToString();
                    dnblst.Add(item);
                }
                dbcon.Close();
            }

            return dnblst;

        }

        public dashboardmodel ViewMstEmpDtl(string empno)
        {
            dashboardmodel items = new dashboardmodel();
            using (SqlConnection dbcon = new SqlConnection(ConfigurationManager.ConnectionStrings["ITDBEntities"].ToString()))
            {
                // The select adds the folder to the stored name, so a stored "x.jpg" comes back as
                // "~/Captures/x.jpg". A NULL imgpth stays NULL under SQL Server's default null
                // concatenation, and ToString then gives "".
                string strQuery = "select trnno,empcode,name,design,department,fromdt,todt,bf,lunch,dinner,sts,'~/Captures/'+imgpth as imgpth  ";
                strQuery = strQuery + " from DNBMst";
                strQuery = strQuery + " where empcode = @empcode";
                using (SqlCommand cmd = new SqlCommand(strQuery))
                {
                    cmd.Parameters.AddWithValue("@empcode", empno ?? "");
                    cmd.Connection = dbcon;
                    dbcon.Open();
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            items.trnno = Convert.ToInt32(rdr["trnno"]);
                            items.empcode = rdr["empcode"].ToString();
                            items.empname = rdr["name"].ToString();
                            items.designation = rdr["design"].ToString();
                            items.department = rdr["department"].ToString();
                            items.fromdt = rdr["fromdt"].ToString();
                            items.todt = rdr["todt"].ToString();
                            items.breakfast = rdr["bf"].ToString();
                            items.lunch = rdr["lunch"].ToString();
                            items.dinner = rdr["dinner"].ToString();
                            items.sts = rdr["sts"].ToString();
                            items.imgpth = rdr["imgpth"].ToString();
                            
                        }

                        dbcon.Close();
                    }
                    return items;
                }
            }


        }

    }
}
