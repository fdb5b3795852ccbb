namespace TallyEditor
{
    /// <summary>
    /// Closed is 1 and open is 0, so casting a state to int gives 1 for an active pin.
    /// </summary>
    public enum EGPIO_State
    {
        closed = 1,
        open = 0,
        // the spellings the GPIO and tally views use for the same two values
        Closed = closed, Open = open,
        Set = closed, Clear = open, Cleared = open, eClear = open,
        High = closed, Low = open
    }

    /// <summary>
    /// A GPO's function; the values are the item indices of GPO's UIFunction combo box.
    /// </summary>
    public enum EGPO_Function
    {
        Normal = 0,
        Toggle = 1,
        OneShot = 2
    }
}
