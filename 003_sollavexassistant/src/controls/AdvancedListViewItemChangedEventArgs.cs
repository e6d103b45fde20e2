/*
 * Carries the one item whose state changed, as passed by the Expanded setter to the list's
 * OnExpandedStatusChanged.
 */
namespace sollavex.assistant.controls
{
    public class AdvancedListViewItemChangedEventArgs
    {
        private AdvancedListViewItem m_advlvi;

        public AdvancedListViewItemChangedEventArgs(AdvancedListViewItem advlvi)
        {
            this.m_advlvi = advlvi;
        }

        public AdvancedListViewItem Item
        {
            get { return m_advlvi; }
        }
    }
}
