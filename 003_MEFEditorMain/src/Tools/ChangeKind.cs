/*
 * Enumerates change kinds; removed is -1, so changed is 0, added 1 and bodyChanged 2.
 */
namespace MEFEditor.Main.Tools
{
    internal enum ChangeKind
    {
        removed = -1,
        changed,
        added,
        bodyChanged
    }
}
