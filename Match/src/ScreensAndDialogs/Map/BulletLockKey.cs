/*
 * Keys naming which map event, such as a tutorial, an arrival or a resource drop, holds a bullet
 * lock.
 */
namespace Match.ScreensAndDialogs.Map
{
    public enum BulletLockKey
    {
        AnimationSequence,
        NewBonus,
        KeyBuildingTutorial,
        Arrival,
        MoscowBookPresentation,
        ResourceDrop,
        GiftBoxTutorial,
    }
}
