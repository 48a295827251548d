/*
 * Holds paging, sorting and id-filter settings for a query, with defaults filled in on first read:
 * page 1, page size 20, order by Id, descending. Skip and Take turn Page and PageSize into a row
 * offset and row count, and PageCount derives the number of pages from a Count the caller sets.
 */
namespace SimpleSql
{
    public abstract class Query
    {
        

        private int page;
        public int Page
        {
            get
            {
                // An unset or zero page is stored as 1 when read, so a fresh object yields Skip 0.
                if (page == 0)
                {
                    page = 1;
                }
                return page;
            }
            set
            {
                page = value;
            }
        }
        private int pageSize;
        public int PageSize
        {
            get
            {
                // A zero size becomes 20 when read, which also keeps PageCount from dividing by
                // zero.
                if (pageSize == 0)
                {
                    pageSize = 20;
                }
                return pageSize;
            }
            set
            {
                pageSize = value;
            }
        }
        public int Skip
        {
            get
            {
                // Example: Page 3 with PageSize 20 gives Skip 40.
                return (Page - 1) * PageSize;
            }
        }
        public int Take
        {
            get
            {
                return PageSize;
            }
        }
        private int count;
        public int Count
        {
            get
            {
                return this.count;
            }
            set
            {
                count = value;
            }
        }

        public int PageCount
        {
            get
            {
                // Rounds up a partial last page: Count 45 and PageSize 20 give 3, Count 40 gives
                // 2, Count 0 gives 0.
                if (Count % PageSize != 0)
                {
                    return Count / this.PageSize + 1;
                }
                else
                {
                    return Count / this.PageSize;
                }
            }
        }
        private string orderBy = "Id";
        public string OrderBy
        {
            get
            {
                return orderBy;
            }
        }
        private OrderDirection? orderDirection;
        public OrderDirection OrderDirection
        {
            get
            {
                // The nullable field marks "never set", so Desc is applied only then.
                if (!orderDirection.HasValue)
                {
                    orderDirection = OrderDirection.Desc;
                }
                return orderDirection.Value;
            }
            set
            {
                orderDirection = value;
            }
        }
        public void SetOrderBy(string value)
        {
            orderBy = value;
        }

        public int?[] Ids { get; set; }
        public int? Id { get; set; }
    }
}
