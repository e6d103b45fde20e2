/*
 * Pairs a display name with a value of any type; ToString returns only the name, so list displays
 * show the name while Data keeps the value.
 */
namespace sollavex.assistant.client
{
    public class ComboDataItem<T>
    {
        private string m_name;
        private T m_data;

        public ComboDataItem(string sname, T data)
        {
            m_name = sname;
            m_data = data;
        }

        public string Name { get { return m_name; } }
        public T Data { get { return m_data; } }

        public override string ToString()
        {
            // A null name passed to the constructor comes back here as null.
            return m_name;
        }
    }
}
