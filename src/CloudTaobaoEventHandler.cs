/*
 * Declares the app's event delegate types. The login, navigation and loading-end events take no
 * arguments. Loading start takes StartLoadingEventArgs, and all three item-fetch completions share
 * GetItemFinishedEventArgs.
 */
namespace CloudTaobao
{
    public delegate void AutoLoginFinishedEventHandler();
    public delegate void GotoLoginEventHandler();
    public delegate void GotoMainPageEventHandler();
    public delegate void StartLoadingEventHandler(object source, StartLoadingEventArgs args);
    public delegate void EndLoadingEventHandler();
    public delegate void GetItemFinishedEventHandler(object source, GetItemFinishedEventArgs args);
    public delegate void GetItemDetialFinishedEventHandler(object source, GetItemFinishedEventArgs args);
    public delegate void GetItemBriefFinishedEventHandler(object source, GetItemFinishedEventArgs args);
}
