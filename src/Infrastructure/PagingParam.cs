/*
 * Describes a query window either as page number and size or as a skip count with a limit. The
 * skip-based constructors zero the page fields, so those values also report IsUnlimitedPaging, as
 * does default(PagingParam).
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public struct PagingParam
    {
        /// <summary>
        /// A limit of 0 is passed when only a skip count is given.
        /// </summary>
        public PagingParam(int skipItemsCount) : this(skipItemsCount, 0)
        {
        }

        public PagingParam(int skipItemsCount, int limit)
        {
            PageNumber = 0;
            PageSize = 0;
            SkipItemsCount = skipItemsCount;
            ItemsLimit = limit;
        }

        public PagingParam(uint pageNumber = 0, uint pageSize = Consts.DefaultPageSize)
        {
            PageNumber = pageNumber;
            PageSize = pageSize;
            SkipItemsCount = 0;
            ItemsLimit = 0;
        }

        public uint PageNumber { get; }

        public uint PageSize { get; }

        public bool IsUnlimitedPaging => PageNumber == 0 && PageSize == 0;

        public int SkipItemsCount { get; }

        public int ItemsLimit { get; }
    }
}
