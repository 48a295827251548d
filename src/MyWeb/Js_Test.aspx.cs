/*
 * Loads one page of content records, newest Id first, and stores the first table as a JSON array
 * of row objects in JsonText. Page_Load counts all records into pcount and reads the page number
 * from the query string, with 0 as the fallback. It then fetches the page through bll and hands
 * the table to DataTableToJson.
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
using MyWeb.BLL;
using MyWeb.Model;
using System.Collections.Generic;


namespace MyWeb
{
    public partial class Js_Test : System.Web.UI.Page
    {
        public readonly int pagesize = 4;
        public readonly int kindId=3;
        public string JsonText = "";
        public int pcount;
        public int page;

        protected void Page_Load(object sender, EventArgs e)
        {

            MyWeb.BLL.Contents bll = new MyWeb.BLL.Contents();
            pcount = bll.GetCount("");
            //接受一个页数变量默认等于0
            if (!Int32.TryParse(Request.QueryString["page"], out page))
            {
                page = 0;
            }
            DataSet ds = bll.GetPageList(pagesize, page, "", "Id desc");
            JsonText = DataTableToJson(ds.Tables[0]);
        }

        /// <summary>
        /// 数据表转为json格式
        /// </summary>
        public static string DataTableToJson(DataTable table)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            ArrayList dic = new ArrayList();
            foreach (DataRow dr in table.Rows)
            {
                Dictionary<string, object> drow = new Dictionary<string, object>();
                foreach (DataColumn dc in table.Columns)
                {
                    // Each row becomes a dictionary from column name to raw value, so the
                    // serializer quotes the names and keeps numbers as numbers, for example
                    // {"Id":5,"Title":"a"}.
                    drow.Add(dc.ColumnName, dr[dc.ColumnName]);
                }
                dic.Add(drow);
            }
            return jss.Serialize(dic);
        }
    }
}
