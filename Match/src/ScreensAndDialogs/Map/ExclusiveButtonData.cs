/*
 * Pairs one exclusive button with a map of lock flags for each button; the map is stored as
 * passed, not copied.
 */
using Lime;
using System.Collections.Generic;

namespace Match.ScreensAndDialogs.Map
{    
    public class ExclusiveButtonData
    {
        public Dictionary<Button, bool> ButtonLocks { get; private set; }
        public Button ExclusiveButton { get; private set; }

        public ExclusiveButtonData(Button exclusiveButton, Dictionary<Button, bool> buttonLocks)
        {
            ButtonLocks = buttonLocks;
            ExclusiveButton = exclusiveButton;
        }
    }
}
