/*
 * Tutorial hint visuals: Highlight picks the arrow, finger gesture or fade shown, with None for no
 * hint, and Accent sets how the target looks.
 */
namespace Match.Tutorial
{
    public enum Highlight
    {
        None,
        Arrow,
        ArrowToBottom,
        DoubleArrow,
        GentleFade,
        RotationArrow,
        PinchOutArrow,
        PinchInArrow,
        DoubleArrowHorizontal,
        ArrowToLeftTop,
        FingerToBottom,
        FingerToRight,
        FingerToTop,
        FingerToLeft,
        FingerDoubleTap,
        FingerSingleTap,
        FingerTwoHorrizontal,
        FingerTwoVertical,
    }

    public enum Accent
    {
        Default,
        Enabled,
        Disabled,
        HeavyFade,
    }
}
