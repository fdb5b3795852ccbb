/*
 * Shows grids of 16-bit values as color-mapped bitmaps. Each GS12eyeBuffer owns a 128 by 256
 * WriteableBitmap and a per-slice value store. FeedData takes one slice per call, as UInt16 words
 * or as text with four characters per word, stores it and repaints that row, or the whole bitmap
 * when the overall maximum changes, since every color is scaled by that maximum. The control lists
 * a dictionary's buffers in a combo box, shows the selected bitmap and lets a button call that
 * buffer's Refresh callback.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenroRa
{
    public partial class GS12eye : UserControl
    {
        public class GS12eyeBuffer
        {
            /// <summary>
            /// One row per slice 0–255 and one column per value, 128 wide; as a WPF object it may
            /// only be written on the thread that created it.
            /// </summary>
            public WriteableBitmap Buffer = new WriteableBitmap(128, 256, 96, 96, PixelFormats.Bgr32, null);

            public GS12eyeBuffer(String Title, Action Refresh)
            {
                this.Title = Title;
                this.Refresh = Refresh;
            }

            public String Title { get; private set; }

            public Action Refresh;

            /// <summary>
            /// Overall maximum that sets the color scale; BiggestCells holds each slice's own
            /// maximum, and memory holds each slice's values, allocated on first feed.
            /// </summary>
            private UInt16 BiggestCell = 0;
            private UInt16[][] memory = new UInt16[256][];
            UInt16[] BiggestCells = new UInt16[256];

            /// <summary>
            /// Clamps channels given in 0..1 to bytes and packs them with the first argument in
            /// bits 0–7, the second in 8–15 and the third in 16–23.
            /// </summary>
            private static int GetColor(double R, double G, double B)
            {
                byte R8 = (R <= 0) ? (byte)0 : (R >= 1) ? (byte)0xFF : (byte)(R * 0xFF);
                byte G8 = (G <= 0) ? (byte)0 : (G >= 1) ? (byte)0xFF : (byte)(G * 0xFF);
                byte B8 = (B <= 0) ? (byte)0 : (B >= 1) ? (byte)0xFF : (byte)(B * 0xFF);

                return B8 << 0x10 | G8 << 0x8 | R8;
            }

            /// <summary>
            /// Zero and the exact maximum get fixed dim colors, and other values rise through three
            /// equal bands of the scale. Example: BiggestCell 300 and Value 150 give percent 0.5,
            /// the middle band, so the result is GetColor(1, about 0.5, 0). With BiggestCell 0
            /// every pixel is black.
            /// </summary>
            private int GetPixel(UInt16 Value)
            {
                double percent = Value / (double)BiggestCell;
                if (BiggestCell == 0)
                    return GetColor(0, 0, 0);
                if (Value == 0)
                    return GetColor(0, 0.3, 0);
                if (Value == BiggestCell)
                    return GetColor(0, 0, 0.3);

                if (percent < 0.3333333)
                    return GetColor((percent) / 0.3333333, 0, 0);
                if (percent < 0.666666666)
                    return GetColor(1, (percent - 0.33333333) / 0.3333333, 0);
                else
                    return GetColor(1, 1.0, (percent - 0.66666666) / 0.3333333);
            }

            /// <summary>
            /// The row starts at BackBuffer plus Slice times the stride. Only this row is marked
            /// dirty, and Lock/Unlock keep WPF from presenting a half-written row.
            /// </summary>
            void NormalRefresh(int Slice)
            {
                Buffer.Lock();

                int x;
                Debug.Assert(Buffer.Format == PixelFormats.Bgr32);
                IntPtr pBackBuffer = Buffer.BackBuffer;
                pBackBuffer += Slice * Buffer.BackBufferStride;
                for (x = 0; x < 128; ++x)
                {
                    int RawColor = GetPixel(memory[Slice][x]);
                    System.Runtime.InteropServices.Marshal.WriteInt32(pBackBuffer, RawColor); pBackBuffer += 4;
                }

                Buffer.AddDirtyRect(new Int32Rect(0, Slice, 128, 1));

                Buffer.Unlock();
            }

            /// <summary>
            /// Slices never fed are skipped and keep their old pixels; one dirty rect covers the
            /// whole bitmap.
            /// </summary>
            void CompleteRefresh()
            {
                Buffer.Lock();

                int x, Slice;
                for(Slice=0;Slice<256;++Slice)
                    if (memory[Slice] != null)
                    {
                        Debug.Assert(Buffer.Format == PixelFormats.Bgr32);
                        IntPtr pBackBuffer = Buffer.BackBuffer;
                        pBackBuffer += Slice * Buffer.BackBufferStride;
                        for (x = 0; x < 128; ++x)
                        {
                            int RawColor = GetPixel(memory[Slice][x]);
                            System.Runtime.InteropServices.Marshal.WriteInt32(pBackBuffer, RawColor); pBackBuffer += 4;
                        }
                    }


                    Buffer.AddDirtyRect(new Int32Rect(0, 0, 128, 256));

                Buffer.Unlock();
            }


            public void FeedData(UInt16[] data)
            {
                UInt16 biggest=0;

                // Word 0 is the slice, word 1 must equal the packet size in bytes (word count
                // times 2), and the rest are values: 130 words need word 1 = 260. Packets that
                // fail these checks are dropped.
                if (data.Count() < 2)
                    return;
                if (data[1] != data.Count() * 2)
                    return;

                UInt16 Slice = data[0];
                if (Slice >= 256)
                    return;

                if(memory[Slice]==null)
                    memory[Slice] = new UInt16[256];

                int x;
                for(x=0;x< data.Count() - 2;++x)
                {
                    UInt16 value = data[x + 2];

                    if (value > biggest)
                        biggest = value;

                    memory[Slice][x] = value;
                }
                // Zeroes the columns past the payload so a shorter packet leaves no older values
                // behind.
                for(; x<128;++x)
                    memory[Slice][x] = 0;

                BiggestCells[Slice] = biggest;
                // Taken over all slices, so the scale can also drop when the peak slice is fed
                // again with lower values.
                biggest = BiggestCells.Max();

                if (BiggestCell == biggest)
                {
                    NormalRefresh(Slice);  //  Single slice update
                }
                else
                {
                    BiggestCell = biggest;
                    CompleteRefresh();  //  Complete update
                }
            }

            public void FeedData(String data)
            {
                if(data.Length>=4)
                {
                    // Trailing characters beyond a multiple of four are dropped; each group's four
                    // Unhex results are shifted by 12, 8, 4 and 0.
                    UInt16[] u16s = new UInt16[data.Length / 4];
                    for (int i = 0; i < data.Length / 4; i++)
                        u16s[i] = (ushort)((((byte)data[i * 4	    ]).Unhex() << 12) +
                                           (((byte)data[i * 4 + 1]).Unhex() <<  8) +
                                           (((byte)data[i * 4 + 2]).Unhex() <<  4) +
                                           ((byte)data[i * 4 + 3]).Unhex());
                    FeedData(u16s);
                }
            }
        }

        ObservableDictionary<int,GS12eyeBuffer> _GS12EyeBuffers;
        public ObservableDictionary<int, GS12eyeBuffer> GS12EyeBuffers 
        {
            set
            {
                // Assigning the same dictionary keeps the current list. Otherwise the combo box is
                // rebuilt from the entries present now, with each item's Tag holding its buffer.
                if (_GS12EyeBuffers == value)
                    return;

                CBUI.Items.Clear();
                _GS12EyeBuffers = value;
                if (_GS12EyeBuffers != null)
                {
                    foreach(KeyValuePair<int, GS12eyeBuffer> kvp in _GS12EyeBuffers)
                    {
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Content = kvp.Value.Title;
                        cbi.Tag = kvp.Value;
                        CBUI.Items.Add(cbi);
                    }

                    if(CBUI.Items.Count>0)
                        CBUI.SelectedIndex = 0;
                }
            }
        }

        public GS12eye()
        {
            InitializeComponent();
        }

        private void CBUI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(CBUI.SelectedItem!=null)
            {
                // Source is the buffer's own bitmap, so later FeedData calls update the picture
                // directly.
                ImageUI.Source =( (CBUI.SelectedItem as ComboBoxItem).Tag as GS12eyeBuffer).Buffer;
            } 
            else
            {
                ImageUI.Source = null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(CBUI.SelectedItem!=null)
            {
                try
                {
                    ((CBUI.SelectedItem as ComboBoxItem).Tag as GS12eyeBuffer).Refresh();
                }
                catch(Exception )
                {
                    Debugger.Break();
                }
            }
        }
    }
}
