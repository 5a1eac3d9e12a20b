/*
 * Builds a COPYDATASTRUCT by hand in unmanaged memory to check that TryGetPayload accepts only the
 * help schema, and checks that GetAppCommandLParam strips the device bits from lParam.
 */
using System;
using System.Runtime.InteropServices;
using HelpServer.EmbeddedHelpBrowser;
using Xunit;

namespace HelpServer.Tests
{
  public class SafeNativeMethodsTests
  {
    [Fact]
    public void TryGetPayloadGivesTheTopicOfTheHelpSchemaOnly()
    {
      const SafeNativeMethods.PredefinedCopyDataSchema schema = SafeNativeMethods.PredefinedCopyDataSchema.SpotlightHelp;
      IntPtr text = Marshal.StringToHGlobalUni("intro");
      // Three pointer-sized slots fit the struct on 32- and 64-bit alike, because cbData is padded
      // to pointer size before lpData.
      IntPtr copyData = Marshal.AllocHGlobal(3 * IntPtr.Size);
      try
      {
        // COPYDATASTRUCT: dwData, cbData (the text with its NUL), lpData.
        Marshal.WriteIntPtr(copyData, 0, new IntPtr((int)schema));
        // Twelve bytes are the five characters of "intro" plus the NUL, at two bytes each;
        // TryGetPayload reads six characters and trims the NUL.
        Marshal.WriteInt32(copyData, IntPtr.Size, 12);
        Marshal.WriteIntPtr(copyData, 2 * IntPtr.Size, text);
        string payload;
        Assert.True(SafeNativeMethods.TryGetPayload(schema, copyData, out payload));
        Assert.Equal("intro", payload);

        // Any other dwData gives false, with a null payload.
        Marshal.WriteIntPtr(copyData, 0, new IntPtr(0x7777));
        Assert.False(SafeNativeMethods.TryGetPayload(schema, copyData, out payload));
      }
      finally
      {
        Marshal.FreeHGlobal(copyData);
        Marshal.FreeHGlobal(text);
      }
    }

    [Fact]
    public void GetAppCommandLParamDropsTheDeviceBits()
    {
      // High word 0x8001 loses its top four device bits and leaves command 1.
      Assert.Equal(1, SafeNativeMethods.GetAppCommandLParam(new IntPtr(unchecked((int)0x80010000))));
      // High word 0x1002 gives command 2 in the same way.
      Assert.Equal(2, SafeNativeMethods.GetAppCommandLParam(new IntPtr(0x10020000)));
    }
  }
}
