/*
 * Tracks paging state for a grid and exposes four commands that move CurrentPage. First and
 * Previous are enabled only while the current page is above 1. Next and Last are enabled only
 * while there is more than one page and the current page is below PageCount. UpdatePaging copies a
 * DynamicData page response into the properties, and their change notifications re-evaluate which
 * commands are enabled.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using ReactiveUI;
using DynamicData.Operators;
using System.Reactive;
using DynamicData;
using System.Linq.Expressions;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// Storage class to track paging within a grid.
    /// </summary>
    public class PageParameterData : ReactiveObject
    {
        private int currentpage;
        private int pagesize;
        private int totalcount;
        /// <summary>
        /// Starts at 1, so Next and Last stay disabled until UpdatePaging reports more pages.
        /// </summary>
        private int pagecount = 1;
        public PageParameterData(int currentpage, int pagesize) {
            this.currentpage = currentpage;
            this.pagesize = pagesize;
            // Shared by FirstPage and PreviousPage: page 1 yields false, page 2 yields true.
            var previousExist = this.WhenAnyValue(x => x.CurrentPage, (int pageno) => pageno > 1);
            // Shared by NextPage and LastPage: page 2 of 3 yields true, page 3 of 3 yields false,
            // and any single-page grid yields false.
            var nextExist = this.WhenAnyValue(x => x.CurrentPage, x => x.PageCount, (int pageno, int pages) => pages > 1 && pageno < pages);
            this.FirstPage = ReactiveCommand.Create(this.ExecuteFirstPage, previousExist);
            this.LastPage = ReactiveCommand.Create(this.ExecuteLastPage, nextExist);
            this.NextPage = ReactiveCommand.Create(this.ExecuteNextPage, nextExist);
            this.PreviousPage = ReactiveCommand.Create(this.ExecutePreviousPage, previousExist);
        }


        public int CurrentPage { get=>currentpage; set=>this.RaiseAndSetIfChanged(ref currentpage,value); }

        public int PageCount { get=>pagecount; set=>this.RaiseAndSetIfChanged(ref pagecount,value); }

        public int PageSize { get=>this.pagesize; set=>this.RaiseAndSetIfChanged(ref pagesize,value); }

        public int TotalCount { get=>this.totalcount; set=>this.RaiseAndSetIfChanged(ref totalcount,value); }




        /// <summary>
        /// Each setter raises a change only when the value differs.
        /// </summary>
        public void UpdatePaging(IPageResponse response)
        {
            this.CurrentPage = response.Page;
            this.PageSize = response.PageSize;
            this.PageCount = response.Pages;
            this.TotalCount = response.TotalSize;
        }
        public ReactiveCommand<Unit, Unit> FirstPage { get; private set; }
        private void ExecuteFirstPage()
        {
            this.CurrentPage = 1;
        }
        public ReactiveCommand<Unit, Unit> LastPage { get; private set; }
        private void ExecuteLastPage()
        {
            this.CurrentPage = PageCount;
        }

        public ReactiveCommand<Unit, Unit> NextPage { get; set; }
        private void ExecuteNextPage()
        {
            // Goes through the setter, so the notification fires and the command conditions
            // update.
            this.CurrentPage++;
        }
        public ReactiveCommand<Unit, Unit> PreviousPage { get; set; }
        private void ExecutePreviousPage()
        {
            this.CurrentPage--;
        }
    }
}
