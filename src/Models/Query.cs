namespace MyWeb.Models
{
    public class Query
    {
        #region Private Varibles
        private int page;  // Current page
        private int pageSize;  // Page size, default is 20
        private int count;  // Total number of records.
        private string orderBy;  //Sorting field, default is Id
        private OrderDirection? orderDirection;  // Sort direction, default is Desc
        #endregion


        public int Page  // Current page
        {
            get
            {
                // Zero means unset, so the default is stored back. Negative values pass through
                // unchanged.
                if (page == 0)
                {
                    page = 1;
                }
                return page;
            }
            set { page = value; }
        }
        
        public int PageSize  // Page size, default is 20
        {
            get
            {
                if (pageSize == 0)
                {
                    pageSize = 20;
                }
                return pageSize;
            }
            set { pageSize = value; }
        }

        public int Skip  // Skip
        {
            get
            {
                // Page 3 with PageSize 20 skips 40 records. An unset Page reads as 1, so it skips
                // 0.
                return (Page - 1) * PageSize;
            }
        }
        
        public int Take  // Take
        {
            get { return PageSize; }
        }

        public int Count  // Total number of records.
        {
            get { return count; }
            set { count = value; }
        }

        public int PageCount  // Total pages.
        {
            get
            {
                // Rounds up: Count 45 with PageSize 20 gives 3 pages, and Count 0 gives 0.
                // PageSize never reads as zero here.
                if (Count % PageSize != 0)
                {
                    return Count / PageSize + 1;
                }
                else
                {
                    return Count / PageSize;
                }
            }
        }

        public string OrderBy  // Sorting field, default is Id
        {
            get
            {
                // Whitespace-only names also fall back to "Id".
                if (string.IsNullOrWhiteSpace(orderBy))
                {
                    orderBy = "Id";
                }
                return orderBy;
            }
            set { orderBy = value; }
        }

        public OrderDirection OrderDirection  // Sort direction, default is Desc
        {
            get 
            {
                // The field is nullable because the enum default is Asc, so only an unset value
                // becomes Desc.
                if (orderDirection == null)
                {
                    orderDirection = OrderDirection.Desc;
                }
                return orderDirection.Value; 
            }
            set { orderDirection = value; }
        }

        public int?[] Ids { get; set; }  // Id list.
        public int? Id { get; set; }  // Id
    }

    public enum OrderDirection
    {
        Asc,
        Desc
    }
}
