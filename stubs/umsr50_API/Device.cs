// Stand-in for the device vendor's umsr50_API (not available): one device (controller) and the
// lists of its program, an in-memory model written from the callers in src/.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using umsr50_API.Blocks;
using umsr50_API.Blocks.Designer;

namespace umsr50_API.umsrSystem
{
    public class umsrDevice
    {
        /// <summary>Most function blocks a device's program can hold (ids 1..MaxBlocks).</summary>
        public const int MaxBlocks = 32;

        public umsrDevice()
        {
            BlockList = new umsrBlockList(this);
            DesignerItems = new umsrDesignerItemList(this);
        }

        public umsrBlockList BlockList { get; }
        public umsrDesignerItemList DesignerItems { get; }
        /// <summary>True when the program was loaded from a file: no device to read live values from.</summary>
        public bool FileViewMode { get; set; }

        /// <summary>
        /// Would write the device's settings and program to the controller. No device is reached
        /// here: the data stays in this in-memory model.
        /// </summary>
        public void WriteDeviceData(bool writeProgram, bool showResult)
        {
        }
    }

    /// <summary>The function blocks of the device's program.</summary>
    public class umsrBlockList : IEnumerable<umsrBlock>
    {
        private readonly umsrDevice device;
        private readonly List<umsrBlock> blocks = new List<umsrBlock>();

        internal umsrBlockList(umsrDevice device)
        {
            this.device = device;
        }

        private umsrBlock[] Snapshot()
        {
            lock (blocks) return blocks.ToArray();
        }

        public IEnumerator<umsrBlock> GetEnumerator()
        {
            return ((IEnumerable<umsrBlock>)Snapshot()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool CanBlockInsert()
        {
            lock (blocks) return blocks.Count < umsrDevice.MaxBlocks;
        }

        public void InsertNewBlock(umsrBlock block)
        {
            lock (blocks)
            {
                if (blocks.Contains(block)) return;
                blocks.Add(block);
            }
            block.Device = device;
            block.IsBlockUse = true;
            foreach (var sw in device.DesignerItems) sw.NotifyTarget();
        }

        /// <summary>Removes block id and frees every input (and switch item) wired to it.</summary>
        public void ClearBlock(byte id)
        {
            umsrBlock block;
            lock (blocks)
            {
                block = blocks.FirstOrDefault(b => b.Id == id);
                if (block == null) return;
                blocks.Remove(block);
            }
            block.IsBlockUse = false;
            foreach (umsrBlock b in Snapshot())
            {
                foreach (var c in b.InConnectionList.Where(c => c.BlockId == id).ToList())
                    b.SetInToBlock(c.InIndex, InConnections.NotConnected, PORTMODE.CONSTVALUE_0);
            }
            foreach (SwitchBlock sw in device.DesignerItems.Where(s => s.BlockId == id))
                sw.RemoveConnection();
        }

        /// <summary>
        /// Reads the live values of the blocks from the device. No device is reached here: the
        /// values stay as they are in memory, and each block in use raises DataChanged (on the
        /// calling thread).
        /// </summary>
        public void UpdateBlockData()
        {
            foreach (umsrBlock b in Snapshot())
            {
                if (b.IsBlockUse) b.RaiseDataChanged();
            }
        }

        /// <summary>
        /// Would refresh the list of the device's hardware blocks not yet placed. The device's
        /// hardware is not modelled here, so there is nothing to refresh.
        /// </summary>
        public void RefreshUnusedHarwarelist()
        {
        }

        /// <summary>
        /// One line per wire between the block and a block on another sheet, in either direction;
        /// null when there is none.
        /// </summary>
        public string GetConnectedBlocksFromOtherSheetAsText(umsrBlock block)
        {
            StringBuilder sb = new StringBuilder();
            umsrBlock[] all = Snapshot();
            int sheet = block.MetaInfo.BlattNummer;
            foreach (var c in block.InConnectionList.Where(c => c.BlockId != InConnections.NotConnected))
            {
                umsrBlock src = all.FirstOrDefault(b => b.Id == c.BlockId);
                if (src != null && src != block && src.MetaInfo.BlattNummer != sheet)
                    sb.AppendLine(string.Format("Blatt {0}: {1} \"{2}\" -> Eingang \"{3}\"", src.MetaInfo.BlattNummer, src.NameOrIdText, src.GetOutLabel(c.ValSel), c.Label));
            }
            foreach (umsrBlock dst in all.Where(b => b != block && b.MetaInfo.BlattNummer != sheet))
            {
                foreach (var c in dst.InConnectionList.Where(c => c.BlockId == block.Id))
                    sb.AppendLine(string.Format("Blatt {0}: Ausgang \"{1}\" -> {2}, Eingang \"{3}\"", dst.MetaInfo.BlattNummer, block.GetOutLabel(c.ValSel), dst.NameOrIdText, c.Label));
            }
            return sb.Length == 0 ? null : sb.ToString();
        }
    }

    /// <summary>The switch (designer) items of the device's program.</summary>
    public class umsrDesignerItemList : IEnumerable<SwitchBlock>
    {
        private readonly umsrDevice device;
        private readonly List<SwitchBlock> items = new List<SwitchBlock>();

        internal umsrDesignerItemList(umsrDevice device)
        {
            this.device = device;
        }

        public IEnumerator<SwitchBlock> GetEnumerator()
        {
            SwitchBlock[] copy;
            lock (items) copy = items.ToArray();
            return ((IEnumerable<SwitchBlock>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Adds the item; if its id is taken by another item, it gets the lowest free one.</summary>
        public void InsertNewItem(SwitchBlock item)
        {
            lock (items)
            {
                if (items.Contains(item)) return;
                if (items.Any(s => s.Id == item.Id))
                {
                    int id = 1;
                    while (id < InConnections.NotConnected - 1 && items.Any(s => s.Id == id)) id++;
                    item.Id = (byte)id;
                }
                items.Add(item);
            }
            item.Device = device;
            item.NotifyTarget();
        }

        /// <summary>Removes switch item id; the input it drove uses its own set value again.</summary>
        public void ClearBlock(byte id)
        {
            SwitchBlock item;
            lock (items)
            {
                item = items.FirstOrDefault(s => s.Id == id);
                if (item == null) return;
                items.Remove(item);
            }
            item.NotifyTarget();
        }
    }
}
