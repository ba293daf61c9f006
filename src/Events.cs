/*
 * Defines event-argument carriers for an item-fetch completion and a loading start. Each has a
 * parameterless constructor that keeps the default value (a new Item or an empty message) and one
 * that sets it.
 */
using System;

namespace CloudTaobao
{
    public class Events
    {
        public Events()
        {
        }
    }

    public class GetItemFinishedEventArgs : EventArgs
    {
        public Item item = new Item();
        public GetItemFinishedEventArgs() { }
        public GetItemFinishedEventArgs(Item myitem)
        {
            this.item = myitem;
        }
    }

    public class StartLoadingEventArgs : EventArgs
    {
        public string loadingMsg = "";
        public StartLoadingEventArgs() { }
        public StartLoadingEventArgs(string loadingMsg)
        {
            this.loadingMsg = loadingMsg;
        }
    }
}
