namespace TallyEditor
{
    /// <summary>
    /// Closed is 1 and open is 0, so casting a state to int gives 1 for an active pin.
    /// </summary>
    public enum EGPIO_State
    {
        closed = 1,
        open = 0
    }
}
