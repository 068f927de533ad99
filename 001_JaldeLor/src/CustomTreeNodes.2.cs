/*
 * Builds the configuration TreeView from Settings_v2: a root node, one node per device, at most
 * one tx and one rx channel-group node per device, and a node per communication object under each
 * group. It keeps the user's view stable across rebuilds. TreeStatus is taken from the live tree
 * before a rebuild and records selection and expansion as device indices, group direction and node
 * positions. update_treeView then clears the tree, recreates every node and replays that record.
 * The image keys set by the node classes refer to the ImageList that load_imageList attaches, and
 * each node's context menu carries in its Tag the indices the dialog's click handlers need.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

using JaldeLor.Model;


namespace JaldeLor
{

    public class CustomTreeNodes
    {

        /// <summary>
        /// The node classes choose icons only by these string keys (for example "device",
        /// "co_enabled", "ch_out"), so a key renamed here must also be renamed in the matching
        /// assignIcon.
        /// </summary>
        public static void load_imageList( TreeView treeView )
        {
            ImageList il = new ImageList();
            il.Images.Add( "JalvirixIcon", global::JaldeLor.Properties.Resources.Jalvirix );
            il.Images.Add( "device", global::JaldeLor.Properties.Resources.device_ETS );
            il.Images.Add( "co_disabled", global::JaldeLor.Properties.Resources.comObj_ETS_disabled );
            il.Images.Add( "co_enabled", global::JaldeLor.Properties.Resources.comObj_ETS_enabled );
            il.Images.Add( "ch_in", global::JaldeLor.Properties.Resources.playLeft );
            il.Images.Add( "ch_out", global::JaldeLor.Properties.Resources.playRight );
            treeView.ImageList = il;
        }

        /// <summary>
        /// Rebuilds the whole tree, then restores expansion and selection from ts. The previous
        /// nodes are discarded, so ts must be captured before this call. With hideDisabledCOs true,
        /// inactive objects are skipped, but a group node is still added even when all of its
        /// objects were skipped.
        /// </summary>
        public static void update_treeView( configuration dialog, Settings_v2 settings, TreeView treeView, TreeStatus ts, bool hideDisabledCOs )
        {
            treeView.Nodes.Clear();

            MainTreeNode mtn = new MainTreeNode( settings );
            treeView.Nodes.Add( mtn );

            foreach( SettingDevice_v2 device in settings.ListOfDevices_v2.Values )
            {
                DeviceTreeNode dtn = new DeviceTreeNode( dialog, device );
                mtn.Nodes.Add( dtn );

                // A group node is created on the first EEP that has a channel in that direction
                // and is reused for later EEPs. So all tx objects of a device share one group and
                // all rx objects another. A device with no channel in a direction gets no group
                // for it, and the group order follows whichever direction appears first.
                ChannelGroupTreeNode cgtn_rx = null;
                ChannelGroupTreeNode cgtn_tx = null;
                foreach( SettingEEP_v2 eep in device.listOfEEPs_v2.Values )
                {
                    if( eep.txChannel_v2 != null )
                    {
                        if( cgtn_tx == null )
                        {
                            cgtn_tx = new ChannelGroupTreeNode( dialog, true );
                            dtn.Nodes.Add( cgtn_tx );
                        }

                        foreach( SettingComObj_v2 co2 in eep.txChannel_v2.listOf_comObjs_v2.Values )
                        {
                            SettingComObj_v2 co = co2;
                            if( ( hideDisabledCOs == false ) || ( co.isActive() ) )
                            {
                                ComObjTreeNode cotn = new ComObjTreeNode( dialog, co, device.index, eep.index, true );
                                cgtn_tx.Nodes.Add( cotn );
                            }
                        }
                    }

                    if( eep.rxChannel_v2 != null )
                    {
                        if( cgtn_rx == null )
                        {
                            cgtn_rx = new ChannelGroupTreeNode( dialog, false );
                            dtn.Nodes.Add( cgtn_rx );
                        }

                        foreach( SettingComObj_v2 co2 in eep.rxChannel_v2.listOf_comObjs_v2.Values )
                        {
                            SettingComObj_v2 co = co2;
                            if( ( hideDisabledCOs == false ) || ( co.isActive() ) )
                            {
                                ComObjTreeNode cotn = new ComObjTreeNode( dialog, co, device.index, eep.index, false );
                                cgtn_rx.Nodes.Add( cotn );
                            }
                        }
                    }
                }
            }

            mtn.Expand();

            // Expansion is matched by device index, not by node identity, so the indices in ts
            // must line up with the rebuilt devices; shift_expandedDevices renumbers them when
            // device indices move. A device's groups are only reopened when the device itself is
            // in expandedDevices.
            foreach( DeviceTreeNode dtn in mtn.Nodes )
            {
                if( ts.expandedDevices.ContainsKey( dtn.dev.index ) )
                {
                    dtn.Expand();  // shows the sub-nodes of the device

                    foreach( Par par in ts.expandedChannelGroups.Values )
                    {
                        if( par.deviceIndex == dtn.dev.index )
                        {
                            if( par.rxGroupIsExpanded == true )
                            {
                                expandRxGroup( dtn );
                            }
                            if( par.txGroupIsExpanded == true )
                            {
                                expandTxGroup( dtn );
                            }
                        }
                    }
                }
            }

            // Selection is restored from the most specific record to the least: a com object, then
            // a channel group, then a device. A com object is found by its position (cotn.Index)
            // inside its group, the same value TreeStatus recorded, so whatever object sits at
            // that position after the rebuild gets selected. If nothing matches, SelectedNode is
            // not assigned.
            if( ( ts.selectedDeviceIndex != TreeStatus.noSelected ) &&
                ( ( ts.selectedRxChannelGroup == true ) || ( ts.selectedTxChannelGroup == true ) ) &&
                ( ts.selectedComObjIndex != TreeStatus.noSelected ) )
            {
                foreach( DeviceTreeNode dtn in mtn.Nodes )
                {
                    if( dtn.dev.index == ts.selectedDeviceIndex )
                    {
                        foreach( ChannelGroupTreeNode cgtn in dtn.Nodes )
                        {
                            // Rx is the group with directionKnxToEno false and tx the group with
                            // true, matching how the groups were created above.
                            if( ( ( ts.selectedRxChannelGroup == true ) && ( cgtn.directionKnxToEno == false ) ) ||
                                ( ( ts.selectedTxChannelGroup == true ) && ( cgtn.directionKnxToEno == true ) ) )
                            {
                                foreach( ComObjTreeNode cotn in cgtn.Nodes )
                                {
                                    if( ts.selectedComObjIndex == cotn.Index )
                                    {
                                        // here we set the selected node
                                        treeView.SelectedNode = cotn;
                                        // This break leaves only the object loop. The outer loops
                                        // keep running, but a device never has a second group of
                                        // the same direction, so nothing else can match.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if( ( ts.selectedDeviceIndex != TreeStatus.noSelected ) &&
                     ( ( ts.selectedRxChannelGroup == true ) || ( ts.selectedTxChannelGroup == true ) ) )
            {
                // Group-level selection, used when no com object index was recorded.
                foreach( DeviceTreeNode dtn in mtn.Nodes )
                {
                    if( dtn.dev.index == ts.selectedDeviceIndex )
                    {
                        foreach( ChannelGroupTreeNode cgtn in dtn.Nodes )
                        {
                            if( ( ( ts.selectedRxChannelGroup == true ) && ( cgtn.directionKnxToEno == false ) ) ||
                                ( ( ts.selectedTxChannelGroup == true ) && ( cgtn.directionKnxToEno == true ) ) )
                            {
                                // here we set the selected node
                                treeView.SelectedNode = cgtn;
                                break;
                            }
                        }
                    }
                }
            }
            else if( ts.selectedDeviceIndex != TreeStatus.noSelected )
            {
                // Device-level selection, used when neither a group nor an object was recorded.
                foreach( DeviceTreeNode dtn in mtn.Nodes )
                {
                    if( dtn.dev.index == ts.selectedDeviceIndex )
                    {
                        treeView.SelectedNode = dtn;  // here we set the selected node
                        break;
                    }
                }
            }

            // Called last, once the nodes and the selection are in place.
            dialog.update_labels();
        }

        /// <summary>
        /// Opens only the device's rx group (directionKnxToEno false); expandTxGroup below does the
        /// same for true.
        /// </summary>
        public static void expandRxGroup( DeviceTreeNode dtn )
        {
            foreach( ChannelGroupTreeNode cgtn in dtn.Nodes )
            {
                if( cgtn.directionKnxToEno == false )
                {
                    cgtn.Expand();
                }
            }
        }

        public static void expandTxGroup( DeviceTreeNode dtn )
        {
            foreach( ChannelGroupTreeNode cgtn in dtn.Nodes )
            {
                if( cgtn.directionKnxToEno == true )
                {
                    cgtn.Expand();
                }
            }
        }

        /// <summary>
        /// Root of the tree; its text comes from resource "text18" and it reuses the "device" icon.
        /// </summary>
        public class MainTreeNode : TreeNode
        {
            public MainTreeNode( Settings_v2 settings )
            {
                this.Text = Properties.Resources.ResourceManager.GetString( "text18" );
                this.ImageKey = "device";
                this.SelectedImageKey = "device";
            }

            public void setFont()
            {
                this.NodeFont = new System.Drawing.Font( "Microsoft Sans Serif", (float)( 12 ) );
            }

            public void expandAll()
            {
                base.ExpandAll();
            }

            /// <summary>
            /// Collapses every channel group and then every device; the root node itself stays
            /// expanded.
            /// </summary>
            public void collapseAll()
            {
                foreach( DeviceTreeNode dtn in this.Nodes )
                {
                    foreach( ChannelGroupTreeNode cgtn in dtn.Nodes )
                    {
                        cgtn.Collapse();
                    }
                    dtn.Collapse();
                }
            }
        }

        /// <summary>
        /// Device node labelled from the device and its first EEP. dev is public so update_treeView
        /// and TreeStatus can read dev.index to match nodes against the saved state.
        /// </summary>
        public class DeviceTreeNode : TreeNode
        {
            public SettingDevice_v2 dev;

            public DeviceTreeNode( configuration dialog, SettingDevice_v2 dev )
            {
                this.dev = dev;

                // Numbers are shown one-based and padded to two digits: index 0 gives "01", index
                // 9 gives "10", and index 99 gives "100" with no further padding.
                String number = ( dev.index + 1 ).ToString();
                String name = dev.name;
                String fullName = dev.get_originalFullName( Constants.lang );

                if( number.Length == 1 )
                    number = "0" + number;
                String chip_Id = "";

                String _rorg = "";
                String _func = "";
                String _type = "";

                // The EEP under key 0 supplies the profile shown in braces. If that key is absent,
                // TryGetValue leaves eep null and reading eep.rorg throws; the catch swallows it
                // and the braces show "{--}". If an exception comes part-way through, fields
                // formatted before it are kept.
                try
                {
                    SettingEEP_v2 eep;
                    dev.listOfEEPs_v2.TryGetValue( 0, out eep );
                    _rorg = string.Format( "{0:X}", eep.rorg );
                    if( _rorg.Length < 2 )
                        _rorg = "0" + _rorg;
                    _func = string.Format( "{0:X}", eep.func );
                    if( _func.Length < 2 )
                        _func = "0" + _func;
                    _type = string.Format( "{0:X}", eep.type );
                    if( _type.Length < 2 )
                        _type = "0" + _type;
                }
                catch( Exception )
                {
                }
                // Example: index 0, name "Lamp", rorg 0xA5, func 0x2 and type 0x1 give "N01 : Lamp
                // {A5-02-01}"; chip_Id is always empty here.
                Text = "N" + number + " : " + name + chip_Id + " {" + _rorg + "-" + _func + "-" + _type + "}";
                assignIcon();
                assignContextMenu( dialog, dev.index );
            }

            public String getToolTipText()
            {
                return dev.get_originalFullName( Constants.lang );
            }

            public void assignIcon()
            {
                String imgKey = "device";
                this.ImageKey = imgKey;
                this.SelectedImageKey = imgKey;
            }

            public void assignContextMenu( configuration dialog, Int16 dev_idx )
            {
                this.ContextMenu = new DeviceTreeNode.DeviceContextMenu( dialog, dev_idx );
            }

            /// <summary>
            /// One rename item is wired to the dialog's handler. The DeviceContextMenuTag in Tag
            /// carries the device index for that handler.
            /// </summary>
            public class DeviceContextMenu : ContextMenu
            {
                public DeviceContextMenu( configuration dialog, Int16 dev_idx )
                {
                    this.Name = "DeviceContextMenu";
                    this.Tag = new DeviceContextMenuTag( dev_idx );

                    MenuItem menuItem1 = new MenuItem( Properties.Resources.ResourceManager.GetString( "text22" ), dialog.deviceContextMenu_function_rename_Click );
                    this.MenuItems.Add( menuItem1 );
                }

                public class DeviceContextMenuTag
                {
                    private Int16 deviceIndex;

                    public DeviceContextMenuTag( Int16 deviceIndex )
                    {
                        this.deviceIndex = deviceIndex;
                    }

                    public Int16 getDeviceIndex()
                    {
                        return this.deviceIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Groups the com objects of one direction under a device. directionKnxToEno true is the tx
        /// group, shown with "text23" and the ch_out icon; false is the rx group, shown with
        /// "text24" and ch_in.
        /// </summary>
        public class ChannelGroupTreeNode : TreeNode
        {
            public Boolean directionKnxToEno;

            public ChannelGroupTreeNode( configuration dialog, Boolean directionKnxToEno )
            {
                this.directionKnxToEno = directionKnxToEno;

                if( directionKnxToEno == true )
                {
                    Text = Properties.Resources.ResourceManager.GetString( "text23" );
                }
                else
                {
                    Text = Properties.Resources.ResourceManager.GetString( "text24" );
                }

                assignIcon();
                assignContextMenu( dialog );
            }

            public void setFont()
            {
                this.NodeFont = new System.Drawing.Font( "Microsoft Sans Serif", (float)( 10 ) );
            }

            public String getToolTipText()
            {
                if( this.directionKnxToEno == true )
                    return Properties.Resources.ResourceManager.GetString( "text25" );
                else
                    return Properties.Resources.ResourceManager.GetString( "text26" );
            }

            public void assignIcon()
            {
                String imgKey;
                if( this.directionKnxToEno == true )
                {
                    imgKey = "ch_out";
                }
                else
                {
                    imgKey = "ch_in";
                }
                this.ImageKey = imgKey;
                this.SelectedImageKey = imgKey;
            }

            public void assignContextMenu( configuration dialog )
            {
                this.ContextMenu = new ChannelGroupTreeNode.ChannelGroupContextMenu( dialog, this );
            }

            public class ChannelGroupContextMenu : ContextMenu
            {
                public ChannelGroupContextMenu( configuration dialog, ChannelGroupTreeNode cgtn )
                {
                }
            }
        }

        /// <summary>
        /// Node for one com object, with text "&lt;ETS index&gt; : &lt;name&gt;". An active object
        /// shows e.g. "12 : Switch"; an inactive one shows "## : Switch" in silver with the
        /// disabled icon.
        /// </summary>
        public class ComObjTreeNode : TreeNode
        {
            public SettingComObj_v2 co;

            public ComObjTreeNode( configuration dialog, SettingComObj_v2 co, Int16 dev_idx, Int16 eep_idx, Boolean isKnxToEno )
            {
                this.co = co;
                String number = co.get_realETSindex().ToString();
                String name = co.get_name();

                if( co.isActive() == false )
                {
                    number = "##";  // this means: 'no valid ETS number --> disabled'
                }

                this.Text = number + " : " + name;
                setFont();
                assignIcon();
                assignContextMenu( dialog, dev_idx, eep_idx, isKnxToEno );
            }

            public void setFont()
            {
                if( co.isActive() == true )
                {
                }
                else
                {
                    ForeColor = Color.Silver;
                }
            }

            /// <summary>
            /// Builds " [DPT_main.sub - length] description" with sub zero-padded to three digits.
            /// Main 1, sub 1 and length 1 give " [DPT_1.001 - 1bit] " followed by the description;
            /// any length other than 1 takes "bits".
            /// </summary>
            public String getToolTipText()
            {
                String main = co.get_dpt().mainIndex.ToString();
                String sub = co.get_dpt().subIndex.ToString();
                String length = co.get_dpt().lengthInBits.ToString();
                while( sub.Length < 3 )
                {
                    sub = "0" + sub;
                }
                if( co.get_dpt().lengthInBits == 1 )
                    length += "bit";
                else
                    length += "bits";
                String dpt_info = " [DPT_" + main + "." + sub + " - " + length + "]";
                String description = co.get_description();
                return dpt_info + " " + description;
            }

            public void assignIcon()
            {
                String imgKey;
                if( co.isActive() == false )
                {
                    imgKey = "co_disabled";
                }
                else
                {
                    imgKey = "co_enabled";
                }
                this.ImageKey = imgKey;
                this.SelectedImageKey = imgKey;
            }

            /// <summary>
            /// The active flag decides whether the menu offers disable or enable. co.get_index() is
            /// passed, so the tag holds the object's own index rather than its place in the tree.
            /// </summary>
            public void assignContextMenu( configuration dialog, Int16 dev_idx, Int16 eep_idx, Boolean isKnxToEno )
            {
                if( co.isActive() == true )
                {
                    ContextMenu = new ComObjTreeNode.ComObjectContextMenu( dialog, true, dev_idx, eep_idx, isKnxToEno, co.get_index() );
                }
                else
                {
                    ContextMenu = new ComObjTreeNode.ComObjectContextMenu( dialog, false, dev_idx, eep_idx, isKnxToEno, co.get_index() );
                }
            }

            public class ComObjectContextMenu : ContextMenu
            {
                /// <summary>
                /// The object is looked up again through Constants.settings by the given indices,
                /// so they must refer to the object being shown. An object with a non-null
                /// subSubGroup gets no item, which leaves the menu empty. Otherwise there is
                /// exactly one item: "text27" to disable an active object or "text28" to enable an
                /// inactive one.
                /// </summary>
                public ComObjectContextMenu( configuration dialog, Boolean active, Int16 dev_idx, Int16 eep_idx, Boolean isKnxToEno, Int16 co_idx )
                {
                    this.Name = "ComObjectContextMenu";
                    this.Tag = new ComObjectContextMenuTag( dev_idx, eep_idx, isKnxToEno, co_idx );

                    if( Constants.settings.get_device_v2( dev_idx ).get_eep( eep_idx ).get_channel( isKnxToEno ).get_comObj( co_idx ).subSubGroup == null )
                    {
                        if( active == true )
                        {
                            MenuItem menuItem1 = new MenuItem( Properties.Resources.ResourceManager.GetString( "text27" ), dialog.comObjContextMenu_function_disable_Click );
                            this.MenuItems.Add( menuItem1 );
                        }
                        else
                        {
                            MenuItem menuItem1 = new MenuItem( Properties.Resources.ResourceManager.GetString( "text28" ), dialog.comObjContextMenu_function_enable_Click );
                            this.MenuItems.Add( menuItem1 );
                        }
                    }
                }

                /// <summary>
                /// Carries the com object's location for the menu handlers: device index, EEP
                /// index, direction (true for the tx group, as passed from isKnxToEno) and the
                /// object's own index.
                /// </summary>
                public class ComObjectContextMenuTag
                {
                    private Int16 deviceIndex;
                    private Int16 eepIndex;
                    private Boolean isTxChannelGroup;
                    private Int16 comObjIndex;

                    public ComObjectContextMenuTag( Int16 deviceIndex, Int16 eepIndex, Boolean isTxChannelGroup, Int16 comObjIndex )
                    {
                        this.deviceIndex = deviceIndex;
                        this.eepIndex = eepIndex;
                        this.isTxChannelGroup = isTxChannelGroup;
                        this.comObjIndex = comObjIndex;
                    }

                    public Int16 getDeviceIndex()
                    {
                        return this.deviceIndex;
                    }

                    public Int16 getEepIndex()
                    {
                        return this.eepIndex;
                    }

                    public Boolean getIsTxChannelGroup()
                    {
                        return this.isTxChannelGroup;
                    }

                    public Int16 getComObjIndex()
                    {
                        return this.comObjIndex;
                    }
                }
            }
        }



        /// <summary>
        /// Snapshot of the tree's selection and expansion, stored as indices rather than node
        /// references so it survives update_treeView clearing and recreating every node.
        /// </summary>
        public class TreeStatus
        {
            /// <summary>
            /// Sentinel for "no selection" in the index fields; a real index equal to 255 is
            /// treated the same way.
            /// </summary>
            public const Int16 noSelected = 255;

            public Boolean mainExpanded;

            /// <summary>
            /// Position of the selected object inside its channel group (TreeNode.Index), not the
            /// object's own index.
            /// </summary>
            public Int16 selectedComObjIndex;
            public Boolean selectedRxChannelGroup;  // false
            public Boolean selectedTxChannelGroup;  // true
            public Int16 selectedDeviceIndex;

            /// <summary>
            /// Keyed by device index, with one Par per expanded device. Collapsed devices have no
            /// entry, so the state of their groups is not kept.
            /// </summary>
            public SortedList expandedChannelGroups;
            /// <summary>
            /// Keyed and valued by the same device index; update_treeView only tests whether a key
            /// is present.
            /// </summary>
            public SortedList expandedDevices;

            /// <summary>
            /// Initial state: root expanded, nothing selected and nothing expanded below the root.
            /// </summary>
            public TreeStatus()
            {
                this.mainExpanded = true;
                this.selectedDeviceIndex = noSelected;
                this.selectedRxChannelGroup = false;
                this.selectedTxChannelGroup = false;
                this.selectedComObjIndex = noSelected;
                this.expandedChannelGroups = new SortedList();
                this.expandedDevices = new SortedList();
            }

            /// <summary>
            /// Captures the state of a tree built by update_treeView. tv.Nodes[0] must exist, and
            /// the casts assume object nodes sit under group nodes under device nodes, so any other
            /// node type in those places throws.
            /// </summary>
            public TreeStatus( TreeView tv )
            {
                this.mainExpanded = tv.Nodes[0].IsExpanded;

                this.selectedComObjIndex = noSelected;
                this.selectedRxChannelGroup = false;
                this.selectedTxChannelGroup = false;
                this.selectedDeviceIndex = noSelected;

                // Only one of the rx/tx flags is set, taken from the parent group of a selected
                // object or from a selected group itself. A selected root node leaves everything
                // at noSelected.
                if( tv.SelectedNode is ComObjTreeNode )
                {
                    ComObjTreeNode cotn = (ComObjTreeNode)tv.SelectedNode;
                    this.selectedComObjIndex = (Int16)tv.SelectedNode.Index;
                    ChannelGroupTreeNode cgtn = (ChannelGroupTreeNode)cotn.Parent;
                    if( cgtn.directionKnxToEno == true )
                    {
                        this.selectedTxChannelGroup = true;
                    }
                    else
                    {
                        this.selectedRxChannelGroup = true;
                    }
                    DeviceTreeNode dtn = (DeviceTreeNode)cgtn.Parent;
                    this.selectedDeviceIndex = dtn.dev.index;
                }
                else if( tv.SelectedNode is ChannelGroupTreeNode )
                {
                    ChannelGroupTreeNode cgtn = (ChannelGroupTreeNode)tv.SelectedNode;
                    if( cgtn.directionKnxToEno == true )
                    {
                        this.selectedTxChannelGroup = true;
                    }
                    else
                    {
                        this.selectedRxChannelGroup = true;
                    }
                    DeviceTreeNode dtn = (DeviceTreeNode)cgtn.Parent;
                    this.selectedDeviceIndex = dtn.dev.index;
                }
                else if( tv.SelectedNode is DeviceTreeNode )
                {
                    DeviceTreeNode dtn = (DeviceTreeNode)tv.SelectedNode;
                    this.selectedDeviceIndex = dtn.dev.index;
                }

                // now we store the expansion status
                this.expandedDevices = new SortedList();
                this.expandedChannelGroups = new SortedList();

                // SortedList.Add throws on a duplicate key, so device indices must be unique
                // across the device nodes.
                foreach( DeviceTreeNode dtn in tv.Nodes[0].Nodes )
                {
                    if( dtn.IsExpanded )
                    {
                        // sub-nodes are visible
                        this.expandedDevices.Add( dtn.dev.index, dtn.dev.index );
                        Par par = new Par();
                        par.deviceIndex = dtn.dev.index;

                        foreach( ChannelGroupTreeNode cgtn in dtn.Nodes )
                        {
                            if( cgtn.directionKnxToEno == true )
                            {
                                par.txGroupIsExpanded = cgtn.IsExpanded;
                            }
                            else
                            {
                                par.rxGroupIsExpanded = cgtn.IsExpanded;
                            }
                        }

                        // The Par records the state of both groups; a direction the device has no
                        // group for stays false.
                        this.expandedChannelGroups.Add( dtn.dev.index, par );
                    }
                }
            }

            /// <summary>
            /// Renumbers the stored device indices after the indices from start onward have moved
            /// by shift. With start 3 and shift 1, expanded {1,3,5} becomes {1,4,6} and a selected
            /// device 3 becomes 4. With shift -1, {1,2,3,5} becomes {1,2,4}: index 2 lies in
            /// [start+shift, start) and is dropped, so 3 can move to 2 without a duplicate key
            /// making SortedList.Add throw, and 5 moves to 4. The selected index is adjusted only
            /// when it is at least start.
            /// </summary>
            public void shift_expandedDevices( Int16 start, Int16 shift )
            {
                if( this.selectedDeviceIndex >= start )
                {
                    this.selectedDeviceIndex += shift;
                }
                SortedList newList = new SortedList();
                foreach( Int16 i in this.expandedDevices.Values )
                {
                    // Entries below start are kept only if they stay below start+shift; for a
                    // shift of zero or more, that is all of them.
                    if( i < start )
                    {
                        if( i < ( start + shift ) )
                        {
                            // even after adding shift, the index is still less than 'start'
                            // --> this device is above the new device, so its expansion status will remain the same
                            newList.Add( i, i );
                        }
                        else
                        {
                            // the index is less than 'start', but after adding shift, it's not anymore --> ignore this index
                        }
                    }
                    else
                    {
                        // after the new device
                        newList.Add( ( (Int16)( i + shift ) ), ( (Int16)( i + shift ) ) );
                    }
                }
                this.expandedDevices = newList;

                this.shift_expandedChannelGroups( start, shift );
            }

            /// <summary>
            /// Applies the same rule to the Par records. Moved entries are changed in place, so the
            /// Par objects from the old list now carry the new deviceIndex.
            /// </summary>
            public void shift_expandedChannelGroups( Int16 start, Int16 shift )
            {
                SortedList newList = new SortedList();
                foreach( Par par in this.expandedChannelGroups.Values )
                {
                    if( par.deviceIndex < start )
                    {
                        if( par.deviceIndex < ( start + shift ) )
                        {
                            // even after adding shift, the index is still less than 'start'
                            // --> this device is above the new device, so its expansion status will remain the same
                            newList.Add( par.deviceIndex, par );
                        }
                        else
                        {
                            // the index is less than 'start', but after adding shift, it's not anymore --> ignore this index
                        }
                    }
                    else
                    {
                        // after the new device
                        par.deviceIndex += shift;
                        newList.Add( par.deviceIndex, par );
                    }
                }
                this.expandedChannelGroups = newList;
            }
        }

        /// <summary>
        /// Expansion state of the two channel groups of one device, keyed in
        /// TreeStatus.expandedChannelGroups by deviceIndex.
        /// </summary>
        public class Par
        {
            public Int16 deviceIndex;
            public Boolean rxGroupIsExpanded;
            public Boolean txGroupIsExpanded;
            public Par()
            {
                this.deviceIndex = 0;
                this.rxGroupIsExpanded = false;
                this.txGroupIsExpanded = false;
            }
        }
    }
}
