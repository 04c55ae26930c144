namespace Syriren.Game.Actor
{
    /// <summary>
    /// Animation indexes of the knight's (KNI_) and the Eye of Beholder's (EYE_) animation sets.
    /// </summary>
    public enum eEnemySprite
    {
        EYE_DIED, EYE_FLY, EYE_LASER, EYE_LASER_START, EYE_STONE_END, EYE_STONE_IDLE, EYE_STONE_START,
        KNI_DEFLECT, KNI_DEFLECT_FAIL, KNI_DEFLECT_SUCCESS, KNI_DIED, KNI_HIT, KNI_TELEPORT, KNI_WALK_BACK, KNI_WALK_FRONT, KNI_WALK_SIDE,
    }
}
