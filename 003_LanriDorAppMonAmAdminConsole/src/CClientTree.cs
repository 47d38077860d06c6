/*
 * Fills the client monitor's detail list and client tree from XML client lists. CDrawRoot and
 * CDrawNonRoot request "get_client_list" through the view's query engine. Their DrawListView
 * methods turn an XML document into rows of the shared list view, but only while their own tree
 * node is selected. CDrawClientTree passes its XML to a tree builder chosen by the static
 * AClientTree.ClientTreeState. AClientTree's static tables hold grouping choices and column
 * visibility shared by every view, and CDrawRoot reads FilterColumnList to decide which columns to
 * show. CNonFilterClientTree keeps existing child nodes keyed by postal code so a rebuild can
 * reuse them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.Entities;
using LanriDor.AppMon.AmConsInt;

namespace LanriDor.AppMon.AmAdminConsole
{
    /// <summary>
    /// Draw handler that CNonFilterClientTree.BuildRoot attaches to the "Clients" root node. It
    /// lists registered clients, but only those that already have a child node under this root.
    /// </summary>
    internal class CDrawRoot : CClientMonDraw, IMonIconNodeUID
    {
        /// <summary>
        /// A new GUID is made in each constructor, so every handler instance reports a distinct
        /// IconUID.
        /// </summary>
        private string strIconUID;

        #region IMonIconNodeUID Members
        public string IconUID
        {
            get
            {
                return strIconUID;
            }
        }
        #endregion

        public CDrawRoot(CClientMonView view, TreeNode node)
            : base(view, node, "", "", "")
        {
            //icon change event
            strIconUID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Asks the view's query engine for "get_client_list" on the view's server, port and
        /// service, with an empty argument string. It passes this handler and ForceRefresh along
        /// and returns whatever bool the engine reports.
        /// </summary>
        public override bool NodeExecute(string parameters)
        {
            return View.QueryEngine.CallServiceFunction(
                View, View.Server, View.Port, View.Service, "get_client_list", "",
               this,
                ForceRefresh);
        }

        /// <summary>
        /// Puts the shared detail list in report mode with grid lines and clickable headers. With
        /// ascending sorting, the ListView orders rows by their first cell text, not by reply
        /// order.
        /// </summary>
        protected override void InitViewStyle()
        {
            View.lvDetails.View = System.Windows.Forms.View.Details;
            View.lvDetails.GridLines = true;
            View.lvDetails.Sorting = SortOrder.Ascending;
            View.lvDetails.HeaderStyle = ColumnHeaderStyle.Clickable;
        }
        /// <summary>
        /// Parses /details/clients/client and lays out columns from the first record that parses.
        /// It then updates or adds one row per client, keyed by PostalCode. Rows for clients
        /// missing from this reply, or hidden as terminated, are removed at the end.
        /// </summary>
        protected override void DrawListView(string xmlData)
        {
            System.Windows.Forms.TreeView tv = View.tvClients;
            System.Windows.Forms.ListView lv = View.lvDetails;

            // The list view shows one node at a time. If the user selected another node in the
            // meantime, drawing now would overwrite that node's rows, so the method returns
            // without touching anything.
            if (tv.SelectedNode != Node)
                return;

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Malformed XML makes LoadXml throw here, before layout is suspended.
            doc.LoadXml(xmlData);
            
            XmlNodeList nodes = doc.SelectNodes("/details/clients/client");
            View.SuspendLayout();

            // lv.Tag is read as the handler that last drew the list. If it belongs to this same
            // node, rows can be updated in place; otherwise the list is cleared and rebuilt.
            CClientMonDraw old = (CClientMonDraw)lv.Tag;

            bool bReDraw = true;
            if (old != null)
                bReDraw = !(old.Node == Node);

            // "Column:ReLayOut" acts as a one-shot flag. Its presence forces a full redraw, and
            // removing it lets the next refresh update in place again.
            if (AClientTree.FilterColumnList != null && AClientTree.FilterColumnList["Column:ReLayOut"] != null)
            {
                bReDraw = true;
                AClientTree.FilterColumnList.Remove("Column:ReLayOut");
            }

            // Maps the PostalCode of each child tree node to its handler. Hashtable.Add throws if
            // two child nodes share a postal code.
            Hashtable oldNodes = new Hashtable();
            foreach (TreeNode node in Node.Nodes)
            {
                CClientMonDraw draw = (CClientMonDraw)node.Tag;
                oldNodes.Add(draw.PostalCode, draw);
            }

            // Existing rows keyed by PostalCode, filled only when updating in place. Each entry
            // still here after the loop is deleted, so a match must remove its key.
            Hashtable lvItems = new Hashtable();
            if (!bReDraw)
            {
                foreach (ListViewItem item in lv.Items)
                {
                    CClientMonDraw draw = (CClientMonDraw)item.Tag;
                    lvItems.Add(draw.PostalCode, item);
                }
            }
            else
            {
                lv.Items.Clear();
            }

            bool bDrawTerm = false;
            // The display filter file is read again on every draw. Only its "terminated" key is
            // used here, and terminated clients stay hidden unless that key holds true.
            string strFilterPath = AppDomain.CurrentDomain.BaseDirectory + "config\\_default_.filter";
            System.IO.StreamReader sr = new System.IO.StreamReader(strFilterPath);
            Hashtable filters = CFilterClientInfoV2.LoadClientDisplayFilter(sr.ReadToEnd());
            if (filters != null)
                if (filters["terminated"] != null)
                    bDrawTerm = (bool)filters["terminated"];
            sr.Close();

            // Icon indexes are looked up once per draw: off and on, each with a changed and a new
            // variant, plus terminated.
            int monIconNodeOff = CMonIcon.Idx("pc off");
            int monIconNodeOffChanged = CMonIcon.Idx("pc off changed");
            int monIconNodeOffNew = CMonIcon.Idx("pc off new");
            int monIconNodeOn = CMonIcon.Idx("pc on");
            int monIconNodeOnChanged = CMonIcon.Idx("pc on changed");
            int monIconNodeOnNew = CMonIcon.Idx("pc on new");
            int monIconNodeTerminated = CMonIcon.Idx("pc term");

            string status;
            int imgIdx;
            // One CAgentRec is passed to FromXml for every client node. A node for which FromXml
            // returns false is skipped entirely, including for column layout.
            CAgentRec rec = new CAgentRec();
            bool isFirst = true;

            foreach (XmlNode node in nodes)
            {
                if (!rec.FromXml(node))
                    continue;

                // Custom captions come from the record, so headers are built from the first record
                // that parses. The order is four fixed names, then the custom captions in record
                // order, then five more fixed names. For example, one custom caption X gives ten
                // candidate columns with X fifth.
                if (isFirst)
                {
                    // resize column
                    ArrayList columnlist = new ArrayList();
                    columnlist.Add("Comupter Name");
                    columnlist.Add("IP Address");
                    columnlist.Add("OS");
                    columnlist.Add("OS Version");
                    foreach (CCustomData cdata in rec.CustomData)
                        columnlist.Add(cdata.Caption);
                    columnlist.Add("Mac Address");
                    columnlist.Add("Status");
                    columnlist.Add("AID");
                    columnlist.Add("Previous AID");
                    columnlist.Add("Agent Version");

                    // UpdateColumn edits the shared visibility table, so it runs under that
                    // table's SyncRoot lock.
                    lock (AClientTree.FilterColumnList.SyncRoot)
                    {
                        UpdateColumn(rec, AClientTree.FilterColumnList);
                    }

                    // Visible names reuse existing headers by position, renaming them, and missing
                    // headers are added with width 10. i counts the visible names. For example,
                    // with 12 existing headers and 8 visible names, headers 0 to 7 are renamed and
                    // 11 down to 8 are removed, removing from the end so indexes stay valid.
                    int i = 0;
                    int nColSize = lv.Columns.Count;
                    foreach (string it in columnlist)
                    {
                        if (CheckVisble(it, AClientTree.FilterColumnList))
                        {
                            if (i < nColSize)
                            {
                                lv.Columns[i].Text = it;
                            }
                            else
                            {
                                lv.Columns.Add(it, 10, System.Windows.Forms.HorizontalAlignment.Left);
                            }
                            i++;
                        }
                    }
                    // remove 
                    if (lv.Columns.Count > i)
                    {
                        for (int idx = lv.Columns.Count - 1; idx >= i; idx--)
                        {
                            lv.Columns.RemoveAt(idx);
                        }
                    }
                    isFirst = false;
                }

                // This check comes after the column layout, so headers are still built even when
                // the first client has no tree node. Clients without a node get no row.
                if (oldNodes[rec.PostalCode] == null)
                {
                    continue;
                }

                // ChangedState 3 means terminated; 1 and 2 pick the changed and new icons; any
                // other value is plain. Offline clients keep the status text "Offline" even when
                // changed or new. Online ones read "Changed" or "New", so an online client with
                // state 2 gets the "pc on new" icon and "New".
                bool isShowTerminated = true;
                if (3 != rec.ChangedState)
                {
                    if ("offline" == rec.Status)
                    {
                        status = "Offline";
                        if (1 == rec.ChangedState)
                        {
                            imgIdx = monIconNodeOffChanged;
                        }
                        else if (2 == rec.ChangedState)
                        {
                            imgIdx = monIconNodeOffNew;
                        }
                        else
                        {
                            imgIdx = monIconNodeOff;
                        }
                    }
                    else
                    {
                        status = "Normal";
                        if (1 == rec.ChangedState)
                        {
                            imgIdx = monIconNodeOnChanged;
                            status = "Changed";
                        }
                        else if (2 == rec.ChangedState)
                        {
                            imgIdx = monIconNodeOnNew;
                            status = "New";
                        }
                        else
                        {
                            imgIdx = monIconNodeOn;
                        }
                    }
                }
                else
                {
                    imgIdx = monIconNodeTerminated;
                    // A terminated client is shown only when the filter's "terminated" flag is
                    // true. When it is hidden, its row is not refreshed and its tree icon is left
                    // as it was.
                    isShowTerminated = bDrawTerm;
                    status = "Terminated";
                }

                if (isShowTerminated)
                {
                    // A row is found only when updating in place. Otherwise a new row is made from
                    // cells in the current header order.
                    ListViewItem item = (ListViewItem)lvItems[rec.PostalCode];
                    if (item == null)
                    {
                        string[] cols = AddColumnList(rec, View.lvDetails, status);
                        item = new ListViewItem(cols, imgIdx);
                        lv.Items.Add(item);
                    }
                    else
                    {
                        item.ImageIndex = imgIdx;
                        string[] cols = AddColumnList(rec, View.lvDetails, status);
                        if (cols != null)
                        {
                            if (item.SubItems.Count > cols.Length)
                            {
                                for (int idx = item.SubItems.Count - 1; idx > cols.Length; idx--)
                                    item.SubItems.RemoveAt(idx);
                            }

                            // cols[i] goes to SubItems[i], where SubItems[0] is the row's main
                            // text. Cells beyond the existing count are appended.
                            int subIdx = 0;
                            int subCount = item.SubItems.Count;
                            for (int idx = 0; idx < cols.Length; idx++)
                            {
                                if (subIdx < subCount)
                                    item.SubItems[subIdx++].Text = cols[idx];
                                else
                                    item.SubItems.Add(cols[idx]);
                            }
                        }

                        // Taking the matched row out of lvItems keeps it from being deleted after
                        // the loop.
                        lvItems.Remove(rec.PostalCode);
                    }

                    // Keeps the tree node's icon in step with the row icon. It also tags the row
                    // with the node's handler, because in-place updates read item.Tag as a
                    // CClientMonDraw to get its PostalCode.
                    CClientMonDraw draw = (CClientMonDraw)oldNodes[rec.PostalCode];
                    if (draw != null)
                    {
                        if (imgIdx != draw.Node.ImageIndex)   // 변경되었음
                            draw.Node.ImageIndex = draw.Node.SelectedImageIndex = imgIdx;
                        item.Tag = draw;
                    }
                }
            }

            // Deletes rows whose client was absent from this reply or is now hidden as terminated.
            foreach (ListViewItem item in lvItems.Values)
                lv.Items.Remove(item);

            // A width of -2 makes WinForms size each column to fit both its header and its
            // contents.
            foreach (ColumnHeader ch in lv.Columns)
                ch.Width = -2;
            
            View.ResumeLayout();

        }
        /// <summary>
        /// Builds the set of column names valid for this record: nine fixed names plus its custom
        /// captions. New custom captions are added to ColumnList as hidden. Keys not in the set are
        /// collected first and removed afterwards, because a Hashtable cannot change while it is
        /// being enumerated. NewList.Add throws if a custom caption repeats or equals a fixed name.
        /// </summary>
        private void UpdateColumn(CAgentRec rec, Hashtable ColumnList)
        {
            Hashtable NewList = new Hashtable();
            if (rec != null && ColumnList != null)
            {
                NewList.Add("Comupter Name", false);
                NewList.Add("IP Address", false);
                NewList.Add("OS", false);
                NewList.Add("OS Version", false);
                NewList.Add("Mac Address", false);
                NewList.Add("Status", false);
                NewList.Add("AID", false);
                NewList.Add("Previous AID", false);
                NewList.Add("Agent Version", false);
                foreach (CCustomData cdata in rec.CustomData)
                {
                    if (ColumnList[cdata.Caption] == null)
                        ColumnList.Add(cdata.Caption, false);

                    NewList.Add(cdata.Caption, false);
                }

                Hashtable delList = new Hashtable();
                IDictionaryEnumerator cenum = ColumnList.GetEnumerator();
                while (cenum.MoveNext())
                {
                    string Key = cenum.Key.ToString();
                    if (NewList[Key] == null)
                    {
                        if (delList[Key] == null)
                            delList.Add(Key, Key);
                    }
                }
                foreach (string val in delList.Values)
                {
                    ColumnList.Remove(val);
                }
            }

        }
        /// <summary>
        /// Counts the entries whose value is true. A non-bool value makes the cast throw, and the
        /// catch then returns the count reached so far.
        /// </summary>
        private int TotalVisible(Hashtable FilterList)
        {
            int VisibleCount = 0;
            try
            {
                if (FilterList != null)
                {
                    foreach (bool value in FilterList.Values)
                    {
                        if (value)
                            VisibleCount = VisibleCount + 1;
                    }
                }
            }
            catch
            {

            }
            return VisibleCount;
        }
        /// <summary>
        /// A column is visible unless the table holds false for its name. A null table or a missing
        /// key yields true, and a non-bool value makes the cast throw, which is caught and also
        /// yields true.
        /// </summary>
        private bool CheckVisble(string Text, Hashtable FilterList)
        {
            bool bResult = true;
            try
            {
                if (FilterList != null)
                {
                    if (FilterList[Text] != null)
                    {
                        bResult = (bool)FilterList[Text];
                    }
                }
            }
            catch
            {
            }
            return bResult;
        }
        /// <summary>
        /// Makes one cell per current header by matching the header text. Fixed names are checked
        /// before custom captions, so a custom caption equal to a fixed name is never used. If
        /// several custom entries share a caption, the last one wins, and a header with no match
        /// leaves a null cell. Returns null when rec is null or the list has no columns.
        /// </summary>
        private string[] AddColumnList(CAgentRec rec, ListView List, string StatusText)
        {
            if (rec != null)
            {
                if (List.Columns.Count > 0)
                {
                    string[] Item = new string[List.Columns.Count];
                    for (int i = 0; i < List.Columns.Count; i++)
                    {
                        if (List.Columns[i].Text == "Comupter Name")
                        {
                            Item[i] = rec.MachineName;
                        }
                        else if (List.Columns[i].Text == "IP Address")
                        {
                            Item[i] = rec.IP;
                        }
                        else if (List.Columns[i].Text == "OS")
                        {
                            Item[i] = rec.Os;
                        }
                        else if (List.Columns[i].Text == "OS Version")
                        {
                            Item[i] = rec.OsVersion;
                        }
                        else if (List.Columns[i].Text == "Mac Address")
                        {
                            Item[i] = rec.MacAddress;
                        }
                        else if (List.Columns[i].Text == "Status")
                        {
                            Item[i] = StatusText;
                        }
                        else if (List.Columns[i].Text == "AID")
                        {
                            Item[i] = rec.AID.ToString();
                        }
                        else if (List.Columns[i].Text == "Previous AID")
                        {
                            Item[i] = rec.PrevAID.ToString();
                        }
                        else if (List.Columns[i].Text == "Agent Version")
                        {
                            Item[i] = rec.AgentVersion;
                        }
                        else
                        {
                            foreach (CCustomData cdata in rec.CustomData)
                            {
                                if (List.Columns[i].Text == cdata.Caption)
                                {
                                    Item[i] = cdata.Value;
                                }
                            }
                        }
                    }
                    return Item;
                }
            }
            return null;

        }
        /// <summary>
        /// postalCode is ignored; the clone is a new handler on the same view for the given node,
        /// with a new IconUID.
        /// </summary>
        public override CClientMonDraw Clone(TreeNode node, String postalCode)
        {
            return new CDrawRoot(this.View, node);
        }
    }

    /// <summary>
    /// Draw handler that lists unregistered machines in two columns, computer name and IP, keyed by
    /// IP.
    /// </summary>
    internal class CDrawNonRoot : CClientMonDraw, IMonIconNodeUID
    {
        private string strIconUID;

        #region IMonIconNodeUID Members
        public string IconUID
        {
            get
            {
                return strIconUID;
            }
        }
        #endregion

        public CDrawNonRoot(CClientMonView view, TreeNode node)
            : base(view, node, "", "", "")
        {
            //icon change event
            strIconUID = Guid.NewGuid().ToString();
        }

        public override bool NodeExecute(string parameters)
        {
            return View.QueryEngine.CallServiceFunction(
                View, View.Server, View.Port, View.Service, "get_client_list", "",
               this,
                ForceRefresh);
        }

        protected override void InitViewStyle()
        {
            View.lvDetails.View = System.Windows.Forms.View.Details;
            View.lvDetails.GridLines = true;
            View.lvDetails.Sorting = SortOrder.Ascending;
            View.lvDetails.HeaderStyle = ColumnHeaderStyle.Clickable;
        }
        /// <summary>
        /// Uses the same selection guard and redraw decision as CDrawRoot. The display filter file
        /// is not used, and this handler never writes a row Tag.
        /// </summary>
        protected override void DrawListView(string xmlData)
        {
            System.Windows.Forms.TreeView tv = View.tvClients;
            System.Windows.Forms.ListView lv = View.lvDetails;

            if (tv.SelectedNode != Node)
                return;

            CClientMonDraw old = (CClientMonDraw)lv.Tag;

            bool bReDraw = true;
            if (old != null)
                bReDraw = !(old.Node == Node);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xmlData);

            // The element path must match the reply's spelling exactly; otherwise no nodes are
            // found and existing rows are removed.
            XmlNodeList nodes = doc.SelectNodes("/details/clients/nonregitered/client");
            View.SuspendLayout();

            Hashtable lvItems = new Hashtable();
            if (!bReDraw)
            {
                foreach (ListViewItem item in lv.Items)
                {
                    if (item.SubItems.Count > 1)
                    { 
                        // Indexes existing rows by the IP text in their second cell. Rows with
                        // fewer than two cells are not indexed, so they survive the cleanup.
                        // Hashtable.Add throws if two rows show the same IP.
                        lvItems.Add(item.SubItems[1].Text, item);
                    }
                }
            }
            else
            {
                lv.Items.Clear();
            }
            int monIconNodeOn = CMonIcon.Idx("pc on");

            CNonAgentRec rec = new CNonAgentRec();
            bool isFirst = true;

            // If no node parses, the columns stay as they were and every indexed row is removed.
            foreach (XmlNode node in nodes)
            {
                if (!rec.FromXml(node))
                    continue;

                if (isFirst)
                {
                    // On the first record, the header count is forced to exactly two. Extra
                    // headers are removed from the end, and missing ones are added with
                    // placeholder text that is renamed just below.
                    if (lv.Columns.Count > 2)
                        for (int idx = lv.Columns.Count - 1; idx >= 2; idx--)
                            lv.Columns.RemoveAt(idx);

                    if (lv.Columns.Count < 2)
                        for (int idx = lv.Columns.Count; idx < 2; idx++)
                            lv.Columns.Add(idx.ToString(), 10, System.Windows.Forms.HorizontalAlignment.Left);

                    lv.Columns[0].Text = "Comupter Name";
                    lv.Columns[1].Text = "IP Address";

                    isFirst = false;
                }

                // Rows are matched by IP. A machine with a new IP gets a new row, and unmatched
                // old rows are removed after the loop.
                if (lvItems[rec.IP] != null)
                {
                    ListViewItem item = (ListViewItem)lvItems[rec.IP];
                    item.SubItems[0].Text = rec.MachineName;
                    item.SubItems[1].Text = rec.IP;
                    lvItems.Remove(rec.IP);
                }
                else
                {
                    // New rows get the "pc on" icon; matched rows keep whatever icon they already
                    // had.
                    ListViewItem item = new ListViewItem(rec.MachineName, monIconNodeOn);
                    item.SubItems.Add(rec.IP);
                    lv.Items.Add(item);
                }
            }
            foreach (ListViewItem item in lvItems.Values)
                lv.Items.Remove(item);

            foreach (ColumnHeader ch in lv.Columns)
                ch.Width = -2;

            View.ResumeLayout();
        }

        public override CClientMonDraw Clone(TreeNode node, String postalCode)
        {
            return new CDrawNonRoot(this.View, node);
        }
    }

    #region CClientTree
    /// <summary>
    /// Handler with no tree node of its own. NodeExecute returns true without querying, and drawing
    /// is delegated to the tree builder chosen by ClientTreeState.
    /// </summary>
    internal class CDrawClientTree : CClientMonDraw, IMonIconNodeUID
    {
        private string strIconUID;
        #region IMonIconNodeUID Members
        public string IconUID
        {
            get
            {
                return strIconUID;
            }
        }
        #endregion

        public CDrawClientTree(CClientMonView view)
            : base(view, null, "", "", "")
        {
            //icon change event
            strIconUID = Guid.NewGuid().ToString();
        }

        public override bool NodeExecute(string parameters)
        {
           return true;
        }

        protected override void InitViewStyle()
        {
          
        }

        /// <summary>
        /// GetInstance makes a new builder on every call, so builder fields such as OldNodes start
        /// empty on each draw. When FilterClicked is set, the whole tree is cleared before DrawTree
        /// runs. The flag is reset, so only this one draw clears the tree.
        /// </summary>
        protected override void DrawListView(string xmlData)
        {
            //NonFilterClient Tree
            //FilterClient Tree
            AClientTree Tree = AClientTree.GetInstance(View);
            if (Tree != null)
            {
                //인덱스 초기화 체크
                if (View.FilterClicked)
                {
                    View.tvClients.Nodes.Clear();
                    View.FilterClicked = false;
                }
                Tree.DrawTree(xmlData);
            }
        }
        public override CClientMonDraw Clone(TreeNode node, String postalCode)
        {
            return new CDrawClientTree(this.View);
        }        
    }

    internal abstract partial class AClientTree
    {
        /// <summary>
        /// Selects the tree builder: 0 for CNonFilterClientTree, 1 for CFilterClientTree. Any other
        /// value makes GetInstance return null, and CDrawClientTree then draws nothing.
        /// </summary>
        public static int ClientTreeState = 0;
        public static bool UseGroupingFunction = false;
        public static Hashtable GroupFilterCondition = null;
        public static Hashtable GroupingList = null;
        /// <summary>
        /// Maps a column caption to a bool visibility flag and may also hold the "Column:ReLayOut"
        /// key. Being static, it is shared by every view and is locked on its SyncRoot where it is
        /// edited.
        /// </summary>
        public static Hashtable FilterColumnList = null;

        protected CClientMonView View;

        protected Hashtable OldTerminateNodes = null;

        public AClientTree(CClientMonView View)
        {
            this.View = View;
        }
        public static AClientTree GetInstance(CClientMonView OwnerView)
        {
            if(ClientTreeState == 0)
                return new CNonFilterClientTree(OwnerView);
            else if(ClientTreeState == 1)
                return  new CFilterClientTree(OwnerView);
            else 
                return null;

        }
        /// <summary>
        /// Rebuilds GroupingList with "Status", "OS" and every choice-type custom caption, each
        /// stored with the caption as both key and value. It then rebuilds FilterColumnList,
        /// keeping each caption's existing visibility and defaulting new ones to shown. Keys not
        /// rebuilt here, such as the "Column:ReLayOut" flag, are dropped.
        /// </summary>
        private void CreateGroupFilterInfo(CAgentRec rec)
        {
            if (rec == null) return;

            if (GroupingList == null) GroupingList = new Hashtable();
            lock (GroupingList.SyncRoot)
            {
                GroupingList.Clear();

                GroupingList.Add("Status", "Status");
                GroupingList.Add("OS", "OS");

                foreach (CCustomData cdata in rec.CustomData)
                {
                    if (cdata.CustomType == (long)CustomType.CT_CHOICE)
                    {
                        if (GroupingList[cdata.Caption] == null)
                            GroupingList.Add(cdata.Caption, cdata.Caption);
                    }
                }
            }

            if (FilterColumnList == null) FilterColumnList = new Hashtable();
            lock (FilterColumnList.SyncRoot)
            {
                // Unlike UpdateColumn, which adds new custom captions as hidden, this path adds
                // missing captions as visible.
                bool bShow = true;
                Hashtable NewList = new Hashtable();
                if (FilterColumnList["Comupter Name"] == null)
                    NewList.Add("Comupter Name", bShow);
                else
                    NewList.Add("Comupter Name", (bool)FilterColumnList["Comupter Name"]);

                if (FilterColumnList["IP Address"] == null)
                    NewList.Add("IP Address", bShow);
                else
                    NewList.Add("IP Address", (bool)FilterColumnList["IP Address"]);

                if (FilterColumnList["OS"] == null)
                    NewList.Add("OS", bShow);
                else
                    NewList.Add("OS", (bool)FilterColumnList["OS"]);

                if (FilterColumnList["OS Version"] == null)
                    NewList.Add("OS Version", bShow);
                else
                    NewList.Add("OS Version", (bool)FilterColumnList["OS Version"]);


                foreach (CCustomData cdata in rec.CustomData)
                {
                    if (FilterColumnList[cdata.Caption] == null)
                        NewList.Add(cdata.Caption, bShow);
                    else
                        NewList.Add(cdata.Caption, (bool)FilterColumnList[cdata.Caption]);
                }
                if (FilterColumnList["Mac Address"] == null)
                    NewList.Add("Mac Address", bShow);
                else
                    NewList.Add("Mac Address", (bool)FilterColumnList["Mac Address"]);

                if (FilterColumnList["Status"] == null)
                    NewList.Add("Status", bShow);
                else
                    NewList.Add("Status", (bool)FilterColumnList["Status"]);

                if (FilterColumnList["AID"] == null)
                    NewList.Add("AID", bShow);
                else
                    NewList.Add("AID", (bool)FilterColumnList["AID"]);

                if (FilterColumnList["Previous AID"] == null)
                    NewList.Add("Previous AID", bShow);
                else
                    NewList.Add("Previous AID", (bool)FilterColumnList["Previous AID"]);

                if (FilterColumnList["Agent Version"] == null)
                    NewList.Add("Agent Version", bShow);
                else
                    NewList.Add("Agent Version", (bool)FilterColumnList["Agent Version"]);

                // Swaps in a new table while the lock on the old one is still held. Code holding
                // the old reference keeps seeing the old table, and later locks use the new
                // table's SyncRoot.
                FilterColumnList = NewList;
            }
        }

        #region Abstract Function
        /// <summary>
        /// As CNonFilterClientTree implements them: BuildRoot returns the root, BackupNode records
        /// existing children, ManageClients parses records, BuildGroupNode picks a parent, and
        /// BuildClientNode returns a node to reuse or null.
        /// </summary>
        public abstract TreeNode BuildRoot(TreeView Tree);
        public abstract void BackupNode(TreeNode root);
        public abstract ArrayList ManageClients(XmlNodeList clients);
        public abstract TreeNode BuildGroupNode(TreeNode root, CAgentRec rec);
        public abstract TreeNode BuildClientNode(bool isshown, TreeNode GroupNode, CAgentRec rec);
        public abstract void RemoveUnusedNode(TreeNode root);
        #endregion
    }
    #endregion

    #region CNonFilterClientTree : 가공하지 않는 클라이언트 트리 
    //가공하지 않는 클라이언트 트리.
    internal class CNonFilterClientTree : AClientTree
    {
        /// <summary>
        /// Maps PostalCode to the child TreeNode recorded by the latest BackupNode. It starts
        /// empty, so nodes are reused only after BackupNode runs.
        /// </summary>
        private Hashtable OldNodes;

        public CNonFilterClientTree(CClientMonView View)
            : base(View)
        {
            OldNodes = new Hashtable();
        }
        #region AModeClientTree 멤버
        /// <summary>
        /// Creates the "Clients" root only when the tree is empty; otherwise the first top-level
        /// node becomes the root. In both cases a fresh CDrawRoot replaces the root's handler, and
        /// a null tree returns null.
        /// </summary>
        public override TreeNode BuildRoot(TreeView Tree)
        {
            TreeNode root = null;

            if (Tree != null)
            {
                if (Tree.Nodes.Count == 0)
                {
                    root = new TreeNode("Clients", CMonIcon.Idx("clients"), CMonIcon.Idx("clients"));
                    root.Tag = new CDrawRoot(View, root);
                    Tree.Nodes.Add(root);
                }
                else
                {
                    root = Tree.Nodes[0];
                    root.Tag = new CDrawRoot(View, root);
                }
            }
            return root;
        }
        /// <summary>
        /// Starts a new table on each call. Indexer assignment lets a repeated postal code keep the
        /// last node instead of throwing, and every child's Tag is cast to CClientMonDraw.
        /// </summary>
        public override void BackupNode(TreeNode root)
        {
            OldNodes = new Hashtable();
            foreach (TreeNode node in root.Nodes)
            {
                CClientMonDraw draw = (CClientMonDraw)node.Tag;
                OldNodes[draw.PostalCode] = node;
            }
        }
        /// <summary>
        /// Each client gets its own CAgentRec because the records are kept in the returned list.
        /// Any exception discards them all and returns an empty list, never null.
        /// </summary>
        public override ArrayList ManageClients(XmlNodeList clients)
        {
            ArrayList rowset = new ArrayList();
            try
            {
                CAgentRec rec;
                foreach (XmlNode node in clients)
                {
                    rec = new CAgentRec();
                    if (rec.FromXml(node))
                    {
                        rowset.Add(rec);
                    }
                }
            }
            catch
            {
                rowset = new ArrayList();
            }
            return rowset;
        }
        /// <summary>
        /// No grouping is done: every client is placed directly under the root.
        /// </summary>
        public override TreeNode BuildGroupNode(TreeNode root, CAgentRec rec)
        {
            return root;
        }
        //하위 노드가 존재한다면 반환
        public override TreeNode BuildClientNode(bool isshown, TreeNode GroupNode, CAgentRec rec)
        {
            // Returns null both for a client with no recorded node and for one that is hidden. A
            // hidden client's node is also forgotten, so it cannot be removed twice.
            TreeNode node = null;
            if (OldNodes != null)
            {
                //1. 기존 노드를 반환한다. (사용자 환경설정 유지)
                node = (TreeNode)OldNodes[rec.PostalCode];

                //Isshow가 false일 경우 Clean  (5.5. OldNode ReMove)
                if (node != null && !isshown)
                {
                    // GroupNode is the root here, because BuildGroupNode returns the root, so this
                    // detaches the node from the tree.
                    GroupNode.Nodes.Remove(node);
                    OldNodes.Remove(rec.PostalCode);
                    node = null;
                }
            }

            return node;
        }
        /// <summary>
        /// Has an empty body, so calling it leaves the tree unchanged.
        /// </summary>
        public override void RemoveUnusedNode(TreeNode root)
        {

        }
        #endregion
    }
    #endregion
}
