/*
 * Attaches a Grasshopper value list, filled from a dictionary, to an input of a component and
 * places it to the left of that input. The two overloads differ only in the dictionary value type.
 * Both return at once when the input already has a source, so calling them again on a wired input
 * changes nothing.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System.Collections.Generic;

namespace BATS.Misc
{
    public static class GHHelpers
    {
        public static void AddValueListToDocument(this GH_Component component, GH_Document document, int inputIndex, Dictionary<string, string> values, string nickname,int xOffset=180, int yOffset = 11)
        {
            if (component.Params.Input[inputIndex].SourceCount != 0)
                return;

            // Refreshes the component layout so that the input pivot read below is current before
            // the list is positioned.
            component.Attributes.ExpireLayout();
            component.Attributes.PerformLayout();

            GH_ValueList typeList = new GH_ValueList();
            typeList.CreateAttributes();
            typeList.NickName = nickname;
            typeList.ListItems.Clear();

            foreach (KeyValuePair<string, string> kvp in values)
            {
                // Each value is wrapped in double quotes so the item's expression yields the text
                // itself. Items follow the dictionary's enumeration order.
                typeList.ListItems.Add(new GH_ValueListItem(kvp.Key, @"""" + kvp.Value + @""""));
            }


            document.AddObject(typeList, false, int.MaxValue);
            component.Params.Input[inputIndex].AddSource(typeList);
            System.Drawing.PointF pivot = component.Params.Input[inputIndex].Attributes.Pivot;
            // Places the list xOffset units left of and yOffset units above the input's pivot.
            // With the defaults, a pivot at (500, 300) gives (320, 289).
            typeList.Attributes.Pivot = new System.Drawing.PointF(pivot.X - xOffset, pivot.Y - yOffset);

        }

        public static void AddValueListToDocument(this GH_Component component, GH_Document document, int inputIndex, Dictionary<string, int> values, string nickname, int xOffset = 180, int yOffset = 11)
        {
            if (component.Params.Input[inputIndex].SourceCount != 0)
                return;

            component.Attributes.ExpireLayout();
            component.Attributes.PerformLayout();

            GH_ValueList typeList = new GH_ValueList();
            typeList.CreateAttributes();
            typeList.NickName = nickname;
            typeList.ListItems.Clear();

            foreach (KeyValuePair<string, int> kvp in values)
            {
                // The integer is turned into quoted text in the same way, so the input receives it
                // as text.
                typeList.ListItems.Add(new GH_ValueListItem(kvp.Key, "\"" + kvp.Value.ToString() + "\""));
            }

  
            document.AddObject(typeList, false, int.MaxValue);
            component.Params.Input[inputIndex].AddSource(typeList);
            System.Drawing.PointF pivot = component.Params.Input[inputIndex].Attributes.Pivot;
            typeList.Attributes.Pivot = new System.Drawing.PointF(pivot.X - xOffset, pivot.Y - yOffset);

        }
    }
}
