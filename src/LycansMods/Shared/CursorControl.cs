using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>The cursor shows while any panel holds a request on it.</summary>
    public static class CursorControl
    {
        static int _requests;

        public static bool AnyPanelOpen { get { return _requests > 0; } }

        public static void Request()
        {
            _requests++;
            Cursor.visible = AnyPanelOpen;
        }

        public static void Release()
        {
            _requests--;
            Cursor.visible = AnyPanelOpen;
        }
    }
}
