namespace TallyEditor
{
  /// <summary>
  /// Close_On_False is value 0, so it is the default.
  /// </summary>
  public enum eGPIO_Script_Polarity { Close_On_False, Close_On_True }
  /// <summary>
  /// open is value 0, so default state is open.
  /// </summary>
  public enum eGPIO_State { open, closed }
}
