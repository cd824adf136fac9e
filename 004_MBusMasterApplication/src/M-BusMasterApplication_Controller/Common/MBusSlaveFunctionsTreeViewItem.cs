using System.Collections.Generic;
using System.Windows.Controls;

namespace NorveTia.M_BusMasterApplication {

   /// <summary>
   /// Windows.Controls.TreeView extended component for the slave-functions tree
   /// </summary>
   /// <seealso cref="System.Windows.Controls.TreeViewItem" />
   public class MBusSlaveFunctionsTreeViewItem : TreeViewItem {

      /// <summary>
      /// contructor
      /// </summary>
      public MBusSlaveFunctionsTreeViewItem() {
      }

      //properties

      public int Identifier { get; set; }

      /// <summary>
      /// Hides FrameworkElement.Name, so code holding this item as a TreeViewItem reads the element
      /// name, not this value.
      /// </summary>
      public string Name { get; set; }

      public string Description { get; set; }

      public MBusSlaveFunctionsTreeViewItem ParentItem { get; set; }

      /// <summary>
      /// Stays null until assigned.
      /// </summary>
      public Dictionary<string, object> ContextData { get; set; }
   }
}
