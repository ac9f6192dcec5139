namespace VALSANO.Enemy
{
    /// <summary>
    /// Kind of soldier; the value is sent to the Animator as SoldierType.
    /// </summary>
    public enum Type { Soldier, SkyDiver, Commando }
}
