/*
 * Window that lists project names in a grid, each with a selection flag, and closes when its
 * button is clicked. SetProjectLists turns each name into a ProjectLists row that starts
 * unselected, binds the rows to the grid and returns the first name.
 */
using System.Collections.Generic;
using System.Windows;


namespace IxneNor.CBus.Commission.Views
{
   /// <summary>
   /// 导入工程文件界面
   /// </summary>
   public partial class ImportProjectFile : BaseWindow
    {
      public ImportProjectFile()
      {
         InitializeComponent();
      }

      /// <summary>
      /// 导入工程文件选项列表赋值
      /// </summary>
      /// <param name="projectlist"></param>
      /// <returns></returns>
      public string SetProjectLists(List<string> projectlist)
      {
         // A new row list is built on every call, so calling again replaces the grid's contents
         // instead of adding to them.
         List<ProjectLists> DataLists = new List<ProjectLists>();

         foreach (string name in projectlist)
         {
            ProjectLists list = new();
            list.Selected = false;
            list.ProjectName = name;
            DataLists.Add(list);
         }

         DeviceListGrid.ItemsSource = DataLists;
         // Returns the first input name whatever is ticked in the grid; an empty list makes this
         // index throw, after the grid has already been given an empty source.
         return projectlist[0];
      }
      /// <summary>
      /// 确认按钮关闭窗口
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Button_Click(object sender, RoutedEventArgs e)
       {
            // Only closes the window; no dialog result is set, and the Selected flags stay on the
            // row objects in the grid's ItemsSource.
            this.Close();
       }
      /// <summary>
      /// 导入工程列表 类文件
      /// </summary>
      public class ProjectLists
      {
         /// <summary>
         /// 选中选项
         /// </summary>
         public bool Selected { set; get; }

         /// <summary>
         /// 选项名字
         /// </summary>
         public string ProjectName { set; get; }
      }
   }
}
