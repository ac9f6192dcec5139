namespace VALSANO.Enemy
{
    /// <summary>
    /// The step KS_AIController's FSM runs each frame; NONE leaves the unit inert.
    /// </summary>
    public enum State { NONE, IDLE, PETROLING, CHASE, AIMING, FIRE, RELOAD }
}
