/*
 * Serves one page of content records, newest id first, as JSON written straight into the response.
 * Page_Load counts all records into pcount, reads the page number and calls Serivalize. Serivalize
 * loads the page through the Contents bll, fetches each row's full model by its ID and serializes
 * the models into a JSON array. Along the way it also stores a row-level JSON copy of the same
 * table in JsonText. DataSetToJson is a separate helper that turns every table of a DataSet into a
 * JavaScript object literal.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.Text;
using MyWeb.BLL;
using MyWeb.Model;
using System.Data;
using System.Collections.Generic;


namespace MyWeb
{
    public partial class _Default : System.Web.UI.Page
    {
        public  readonly int pagesize = 4;
        public readonly int kindId=3;
        public string keywords = "";
        private  BLL.Contents bll = new BLL.Contents();
        public string JsonText = "";
        public int pcount;
        public int page;
        public int classId;
        public   IList<Model.Contents> list;
        protected void Page_Load(object sender, EventArgs e)
        {  
           pcount = bll.GetCount("");
           // Request.Params also searches form fields, cookies and server variables. A missing or
           // non-numeric value, such as page=abc, falls back to page 0, while negative numbers
           // pass through unchanged.
           if (!Int32.TryParse(Request.Params["page"], out page))
           {
               page =0;
           }  
             
            
            System.Data.DataSet ds =bll.GetPageList(pagesize,page,"","id desc");
          
            // Writing here puts the JSON ahead of whatever markup the page renders afterwards.
            Response.Write(Serivalize());

        }

        public string Serivalize()
        {         
            JavaScriptSerializer js = new JavaScriptSerializer();
            MyWeb.BLL.Contents bll = new MyWeb.BLL.Contents();

            System.Data.DataSet ds = bll.GetPageList(pagesize, page, "", "id desc");

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Each row costs one more GetModel call, so a page of four rows makes five bll
                // reads in this method.
                int id = Convert.ToInt32(ds.Tables[0].Rows[i]["ID"].ToString());
                MyWeb.Model.Contents model = bll.GetModel(id);
                // The comma goes before every item but the first, so three rows give [a,b,c] and
                // no rows give [].
                sb.Append(i == 0 ? "" : ",").Append(js.Serialize(model));
            }
            JsonText = Dtb2Json(ds.Tables[0]);
            return "[" + sb.ToString() + "]";
            }

        /// <summary>
        ///  将数据集中的所有Table转换为Json字符串。
        /// </summary>
        public static string DataSetToJson(DataSet ds)
        {        
                string json = string.Empty;
                try
                {
               
                    // An empty DataSet is rejected, and the catch below rethrows any error as a
                    // plain Exception carrying only the message.
                    if (ds.Tables.Count == 0)
                    throw new Exception("DataSet中Tables为0");
                    json = "{";
                    for (int d = 0; d < ds.Tables.Count; d++)
                    {
                        // Tables are keyed T1, T2 and so on by position. Keys are unquoted and
                        // values single-quoted, so the result is a JavaScript object literal
                        // rather than strict JSON: one table with ID=1 and Title=a yields
                        // {T1:[{ID:'1',Title:'a'}]}.
                        json += "T" + (d + 1) + ":[";
                        for (int i = 0; i < ds.Tables[d].Rows.Count; i++)
                        {
                            json += "{";
                            for (int j = 0; j < ds.Tables[d].Columns.Count; j++)
                            {
                                // Every value goes through ToString, so numbers become strings and
                                // DBNull becomes ''. The encoding escapes quotes and backslashes
                                // in values, but column names are written as they are.
                                json += ds.Tables[d].Columns[j].ColumnName + ":'" + HttpUtility.JavaScriptStringEncode(ds.Tables[d].Rows[i][j].ToString()) + "'";
                                if (j < ds.Tables[d].Columns.Count - 1)
                                {
                                    json += ",";
                                }
                                
                            }
                            json += "}";
                            if (i < ds.Tables[d].Rows.Count - 1)
                            json += ",";
                         }
                        json += "]";
                        if(d<ds.Tables.Count-1)
                        json += ",";
                         
                    }
                    json += "}";
                }
                catch(Exception ex)
                {
                    throw new Exception(ex.Message);

                }
                return json;
            }


        /// <summary>
        /// 数据表转为json格式
        /// </summary>
        public static string Dtb2Json( DataTable dtb)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            ArrayList dic = new ArrayList();
            foreach (DataRow dr in dtb.Rows)
            {
                Dictionary<string, object> drow = new Dictionary<string, object>();
                foreach (DataColumn dc in dtb.Columns)
                {
                    // Values keep their types, unlike DataSetToJson, so numbers stay numbers and
                    // the serializer quotes the keys.
                    drow.Add(dc.ColumnName, dr[dc.ColumnName]);
                }
                dic.Add(drow);
            }
            return jss.Serialize(dic);
        }

        }
    }
