/*
 * Wraps a WPF canvas so code elsewhere can read and write its title, outline rectangle, check
 * boxes and text blocks through plain getters. Nothing is copied: each property returns the live
 * control built by InitializeComponent, so a change made through it shows on screen directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace FenroRa.DebugView
{
  /// <summary>
  /// Interaction logic for GS12281_UI.xaml
  /// </summary>
  public partial class GS12281_UI : System.Windows.Controls.Canvas
  {
    public GS12281_UI()
    {
      // Has to complete before any property is read, since it is what creates and assigns the RCx_
      // elements.
      InitializeComponent();
    }
    public TextBlock Title
    {
      get
      {
        return RCx_Title;
      }
    }
    public Rectangle Box
    {
      get
      {
        return RCx_Box;
      }
    }
    public CheckBox DDO0_Mute
    {
      get
      {
        return RCx_DDO0_Mute;
      }
    }
    public CheckBox DDO0_Disable
    {
      get
      {
        return RCx_DDO0_Disable;
      }
    }
    public CheckBox DDO0_Bypass
    {
      get
      {
        return RCx_DDO0_Bypass;
      }
    }
    public CheckBox InitOk
    {
      get
      {
        return RCx_InitOk;
      }
    }
    public TextBlock Errors
    {
      get
      {
        return RCx_Errors;
      }
    }
    public TextBlock Dev_Id
    {
      get
      {
        return RCx_Dev_Id;
      }
    }
    public CheckBox PRI_CD
    {
      get
      {
        return RCx_PRI_CD;
      }
    }
    public CheckBox Lock
    {
      get
      {
        return RCx_Lock;
      }
    }
    public CheckBox Sleep
    {
      get
      {
        return RCx_Sleep;
      }
    }
    public TextBlock Rate
    {
      get
      {
        return RCx_Rate;
      }
    }
  }
}
