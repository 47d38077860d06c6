/*
 * Makes tree nodes blink with a busy marker by switching their icon between two overlay images on
 * a 300 ms Windows Forms timer. Subscribe records each node with its original image index, its
 * icon UID and two overlay indices made through CMonIcon, then draws the first frame and starts
 * the timer. Each tick redraws every recorded node with the frame chosen by Show and then flips
 * Show between 0 and 1. List view items whose tag carries the same icon UID follow the node's
 * image. Unsubscribe puts the original index back on the node and its matching items, and stops
 * the timer once no node is left.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
namespace LanriDor.AppMon.AmAdminConsole
{
    public class CIconBlink :IDisposable
    {
        /// <summary>
        /// Frame selector: 0 shows newIdx1 and 1 shows newIdx2; timer_Tick flips it after each pass
        /// over the members.
        /// </summary>
        protected int Show;
        private Timer timer = new Timer();
        /// <summary>
        /// Holds MemberTreeNode values; Subscribe and Unsubscribe lock its SyncRoot while they
        /// change it.
        /// </summary>
        protected ArrayList treeMembers = new ArrayList();

        public CIconBlink()
        {
            Show = 0;
            timer.Interval=300;
            timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// Only stops the timer; subscribed nodes keep whichever frame they showed last.
        /// </summary>
        public void Dispose()
        {
            timer.Stop();
        }

        /// <summary>
        /// One blinking node: the image index to restore, the two frame indices and the list whose
        /// items mirror it. Being a struct, it is copied in and out of the ArrayList, so
        /// ArrayList.Remove finds it by comparing field values.
        /// </summary>
        protected struct MemberTreeNode
        {
            public TreeNode node;
            public ListView list;
            public string IconUID;
            public int orgIdx;
            public int newIdx1;
            public int newIdx2;
        }
        /// <summary>
        /// Any failure, such as a tag that is null or not an IMonIconNodeUID, is reported by
        /// returning a value whose node is null, which Subscribe then rejects.
        /// </summary>
        MemberTreeNode CreateMemberTreeNode(TreeNode node, ListView list)
        {
            MemberTreeNode memTreeNode = new MemberTreeNode();
            try
            {
                memTreeNode.orgIdx = node.ImageIndex;
                memTreeNode.node = node;
                memTreeNode.list = list;
                IMonIconNodeUID tag = (IMonIconNodeUID)node.Tag;
                if (tag != null)
                {
                    memTreeNode.IconUID = tag.IconUID;
                }
                else throw new Exception();

                string orgkey = CMonIcon.KeyOf(memTreeNode.orgIdx);
                // Both frames put the busy marker over the picture behind the node's current key,
                // at 85% and 60% opacity. CreateOverlay caches by base, overlay and alpha, so
                // later nodes with the same key reuse these indices.
                memTreeNode.newIdx1 = CMonIcon.CreateOverlay(orgkey, "_busy", 0.85f);
                memTreeNode.newIdx2 = CMonIcon.CreateOverlay(orgkey, "_busy", 0.6f);

            }
            catch
            {
                memTreeNode.node = null;
            }
            return memTreeNode;
        }

        public void Subscribe(TreeNode tnode, ListView list)
        {
            lock (treeMembers.SyncRoot)
            {
                try
                {
                    // A node that is already blinking is left alone, so subscribing it twice never
                    // overwrites its saved original index.
                    foreach (MemberTreeNode mtnode in treeMembers)
                    {
                        if (mtnode.node == tnode)
                        {
                            return;
                        }
                    }

                    MemberTreeNode memtn = CreateMemberTreeNode(tnode, list);
                    if (memtn.node == tnode)
                    {
                        treeMembers.Add(memtn);

                        // Shows a frame at once instead of after up to one timer interval.
                        DrawTreeIcon(memtn);

                        if (treeMembers.Count != 0)
                        {
                            timer.Start();
                        }
                    }
                }
                catch
                { }
            }
        }
        public void Unsubscribe(TreeNode tree)
        {
            lock (treeMembers.SyncRoot)
            {
                try
                {
                    // Matches are gathered first because an ArrayList cannot be changed while it
                    // is being enumerated.
                    ArrayList removenodes = new ArrayList();
                    foreach (MemberTreeNode mtn in treeMembers)
                    {
                        if (mtn.node == tree)
                        {
                            removenodes.Add(mtn);
                        }
                    }
                    foreach (MemberTreeNode n in removenodes)
                    {
                        treeMembers.Remove(n);

                        tree.ImageIndex = n.orgIdx;
                        tree.SelectedImageIndex = n.orgIdx;
                        System.Drawing.Rectangle b = tree.Bounds;
                        // Widens the area to the left, so the redraw also covers the icon drawn
                        // left of the node's label bounds. A node already removed has no tree
                        // to redraw.
                        b.X -= 48;
                        b.Width += 48;
                        if (tree.TreeView != null)
                            tree.TreeView.Invalidate(b);

                        // DrawTreeIcon switched the list items that share the node's icon UID, so
                        // they get the original index back too.
                        foreach (ListViewItem item in n.list.Items)
                        {
                            IMonIconNodeUID tag = (IMonIconNodeUID)item.Tag;
                            if (tag != null)
                            {
                                if (n.IconUID == tag.IconUID)
                                {
                                    item.ImageIndex = n.orgIdx;
                                    n.list.Invalidate(item.GetBounds(ItemBoundsPortion.Icon));
                                }
                            }
                        }
                    }
                    // The timer stops only when the last member leaves; any other nodes keep
                    // blinking.
                    if (treeMembers.Count == 0)
                    {
                        timer.Stop();
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Sets the frame for the current Show value on the node, copies the node's new index to
        /// each matching list item and invalidates only those areas. Failures are swallowed here,
        /// so one bad member does not end the loop in timer_Tick.
        /// </summary>
        protected virtual void DrawTreeIcon(MemberTreeNode mtnode)
        {
            try
            {
                if (Show == 0)
                {
                    mtnode.node.ImageIndex = mtnode.newIdx1;
                    mtnode.node.SelectedImageIndex = mtnode.newIdx1;
                }
                else if (Show == 1)
                {
                    mtnode.node.ImageIndex = mtnode.newIdx2;
                    mtnode.node.SelectedImageIndex = mtnode.newIdx2;
                }
                System.Drawing.Rectangle b = mtnode.node.Bounds;
                b.X -= 48;
                b.Width += 48;
                mtnode.node.TreeView.Invalidate(b);

                foreach (ListViewItem item in mtnode.list.Items)
                {
                    IMonIconNodeUID tag = (IMonIconNodeUID)item.Tag;
                    if (tag != null)
                    {
                        if (mtnode.IconUID == tag.IconUID)
                        {
                            // Copying the node's index keeps the list icons on the same frame as
                            // the tree.
                            item.ImageIndex = mtnode.node.ImageIndex;
                            mtnode.list.Invalidate(item.GetBounds(ItemBoundsPortion.Icon));
                        }
                    }
                }
            }
            catch
            { }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            foreach (MemberTreeNode member in treeMembers)
            {
                DrawTreeIcon(member);
            }
            // ++Show turns 0 into 1 and 1 into 2, and % 2 maps those to 1 and 0, so the two frames
            // alternate.
            Show = ++Show % 2;
        }
    }
}
