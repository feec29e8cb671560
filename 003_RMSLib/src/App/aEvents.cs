/*
 * Application-wide notice that the code lists or the run's lists changed: whoever loads new lists
 * calls ListsChanged, and the screens that show pick lists refill them on UpdateLists.
 */
namespace RMSLib.App
{
    public class aEvents
    {
        public delegate void EventDelegate();
        public static event EventDelegate UpdateLists;

        public static void ListsChanged()
        {
            EventDelegate handler = UpdateLists;
            if (handler != null)
                handler();
        }
    }
}
