using System.Collections;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using _AlnoDor_Microsoft_Outlook_Addin.Properties;

namespace _AlnoDor_Microsoft_Outlook_Addin
{
    public class OutlookMenuHelper
    {
        /// <summary>
        /// The command bar that holds a control with the given id, or null.
        /// </summary>
        public static CommandBar FindControl(int id, CommandBars commandBars)
        {
            foreach (CommandBar commandBar in commandBars)
            {
                if (FindControl(id, commandBar) != null)
                {
                    return commandBar;
                }
            }
            return null;
        }

        public static CommandBarControl FindControl(int id, CommandBar commandBar)
        {
            foreach (CommandBarControl control in commandBar.Controls)
            {
                if (control.Id == id)
                {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a dial entry per phone number of the contact to its context menu.
        /// </summary>
        public static void AddClickToDialMenu(ArrayList activeItemList, CommandBar commandBar, ContactItem contact)
        {
            foreach (string number in OutlookServiceProvider.GetPhoneNumbers(contact))
            {
                ThisApplication.AddClickToDialToInspector(activeItemList, commandBar, number, number, Resources.BusinessPhone, Resources.BusinessPhoneMask);
            }
        }
    }
}
