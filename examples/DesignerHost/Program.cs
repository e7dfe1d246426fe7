// Example host: plays the part of the device-configuration program that embeds the designer.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DiagramDesigner;
using umsr50_API.Blocks;
using umsr50_API.Blocks.Designer;
using umsr50_API.umsrSystem;

namespace DesignerHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new DiagramDesigner.Application();
            var canvas = new DesignerCanvas { Background = Brushes.White };
            canvas.ContextMenu = new ContextMenu();
            AddMenuItem(canvas, "Beschriftungen anzeigen", canvas.ShowConnectionAndLabelCommand);
            AddMenuItem(canvas, "Beschriftungen ausblenden", canvas.HideConnectionAndLabelCommand);
            AddMenuItem(canvas, "Bedienfenster", canvas.ShowOpertionWindowCommand);
            AddMenuItem(canvas, "Einstellungen", canvas.ShowSettingWindowCommand);

            var window = new Window
            {
                Title = "DiagramDesigner",
                Width = 1100,
                Height = 700,
                // The scroll viewer takes no focus, so the canvas keeps it and gets the shortcut keys.
                Content = new ScrollViewer { Content = canvas, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, Focusable = false },
            };
            // The canvas builds its items and wires once it is in a shown window; setting the
            // device clears the canvas, so the title item is placed after it.
            window.Loaded += (s, e) =>
            {
                canvas.umsr_device = CreateDevice();
                var title = new DesignerItem_TITEL { designsettings = new desT { Text = "Blatt 0", Size = 24 } };
                Canvas.SetLeft(title, 650);
                Canvas.SetTop(title, 400);
                canvas.Children.Add(title);
                canvas.Focus();
            };
            app.Run(window);
        }

        private static void AddMenuItem(DesignerCanvas canvas, string header, ICommand command)
        {
            canvas.ContextMenu.Items.Add(new MenuItem { Header = header, Command = command });
        }

        /// <summary>
        /// Sheet 0: two AND blocks feeding a counter, an addition, a timer driven by a switch item;
        /// sheet 1: an AND block whose output feeds the counter's reset input on sheet 0.
        /// </summary>
        private static umsrDevice CreateDevice()
        {
            var device = new umsrDevice();
            umsrBlock und1 = AddBlock(device, UMSR_BLOCKFUNCTION_CODE.UND, 2, 0, 50, 50);
            umsrBlock und2 = AddBlock(device, UMSR_BLOCKFUNCTION_CODE.UND, 3, 0, 50, 250);
            umsrBlock zaehler = AddBlock(device, UMSR_BLOCKFUNCTION_CODE.ZAEHLER, 0, 0, 400, 100);
            umsrBlock addition = AddBlock(device, UMSR_BLOCKFUNCTION_CODE.ADDITION, 0, 0, 400, 350);
            umsrBlock zeitglied = AddBlock(device, UMSR_BLOCKFUNCTION_CODE.ZEITGLIED, 0, 0, 700, 100);
            umsrBlock fremd = AddBlock(device, UMSR_BLOCKFUNCTION_CODE.UND, 2, 1, 50, 50);

            zaehler.SetInToBlock(1, und1.Id, PORTMODE.OUTPUT_1);
            zaehler.SetInToBlock(2, fremd.Id, PORTMODE.OUTPUT_1);
            addition.SetInToBlock(1, zaehler.Id, PORTMODE.OUTPUT_1);
            zeitglied.SetInToBlock(1, und2.Id, PORTMODE.OUTPUT_1);

            var timer = new SwitchBlock(device, 1, DesignerItemType.Timer200ms);
            timer.MetaInfo.PosX = 200;
            timer.MetaInfo.PosY = 500;
            timer.SetConnection(und2.Id, PORTMODE.OUTPUT_1);
            device.DesignerItems.InsertNewItem(timer);
            return device;
        }

        private static umsrBlock AddBlock(umsrDevice device, UMSR_BLOCKFUNCTION_CODE code, byte ext, int blatt, int x, int y)
        {
            umsrBlock block = umsrBlockFactory.GetBlock(device, 10, code, ext);
            block.MetaInfo.BlattNummer = blatt;
            block.MetaInfo.PosX = x;
            block.MetaInfo.PosY = y;
            block.InitNewBlock();
            device.BlockList.InsertNewBlock(block);
            return block;
        }
    }
}
