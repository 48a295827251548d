/*
 * Loads one page of content records, newest Id first, and maps them onto Contents objects held in
 * the list field. Page_Load stores the total record count in pcount and takes the page number from
 * the query string. It then fetches the page through bll and passes the DataSet to DataSetToIList,
 * which copies columns to properties by reflection.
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
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using MyWeb.BLL;
using MyWeb.Model;

namespace MyWeb
{
    public partial class IList_Test : System.Web.UI.Page
    {
        public readonly int pagesize = 4;
        public IList<MyWeb.Model.Contents> list;

        private MyWeb.BLL.Contents bll = new MyWeb.BLL.Contents();

        public int pcount;
        public int page;
        protected void Page_Load(object sender, EventArgs e)
        {
            pcount = bll.GetCount("");
            //接受一个页数变量默认等于0
            if (!Int32.TryParse(Request.QueryString["page"], out page))
            {
                // A missing or non-numeric page parameter gives page 0, while negative values pass
                // through.
                page = 0;
            }
            DataSet ds = bll.GetPageList(pagesize, page, "", "Id desc");
            list = DataSetToIList(ds);
            
        }

        /// <summary>
        /// 将数据集中的第一个表转换为Contents列表
        /// </summary>
        public static IList<MyWeb.Model.Contents> DataSetToIList(DataSet ds)
        {
            IList<MyWeb.Model.Contents> list = new List<MyWeb.Model.Contents>();
            for (int n = 0; n < ds.Tables[0].Rows.Count; n++)
            {
                MyWeb.Model.Contents _modle = (MyWeb.Model.Contents)Activator.CreateInstance(typeof(MyWeb.Model.Contents));
                PropertyInfo[] propertyInfo = _modle.GetType().GetProperties();
                foreach (PropertyInfo property in propertyInfo)
                {

                    for (int m = 0; m < ds.Tables[0].Columns.Count; m++)
                    {

                        // Names must match exactly, case included: a column Title fills property
                        // Title, but a column title fills nothing. Columns with no property are
                        // ignored, and properties with no column keep their defaults.
                        if (property.Name.Equals(ds.Tables[0].Columns[m].ColumnName))
                        {
                            // DBNull becomes null. Other values are set as they come from the
                            // table, with no conversion, so the column type must suit the
                            // property.
                            if (ds.Tables[0].Rows[n][m] != DBNull.Value)
                            {
                                property.SetValue(_modle, ds.Tables[0].Rows[n][m], null);
                            }
                            else
                            {
                                property.SetValue(_modle, null, null);
                            }
                        }
                    }


                }
                list.Add(_modle);
            }
            return list;
        }
    }
}
