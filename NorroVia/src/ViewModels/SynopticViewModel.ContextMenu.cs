/*
 * Builds the code-made WPF context menu for a synoptic object and handles the routed commands its
 * items raise. DBCreateContextMenu assembles the top-level menu from the View, Functions, Groups,
 * Object Log and Properties entries. The item builders bind enablement and generated submenu lists
 * to this view model's Selection, AlgoViewModelList and flag properties, so the menus follow the
 * current selection without being rebuilt. The Executed/CanExecute handlers here only work once
 * CommandBindingsUpdate has registered them on the control that the menu items target. PanMode and
 * ZoomMode map two checkable modes onto the single shared editStatus field, with select as the
 * fallback.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using NorroVia.Commands;
using NorroVia.Converters;
using NorroVia.Models;
using System.Collections.Generic;
using NorroVia.Utils;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;

namespace NorroVia.ViewModels
{
    public partial class SynopticViewModel : ViewModelBase
    {
        #region edit status utils

        /// <summary>
        /// Pan on/off view over editStatus; turning it off always falls back to select mode, never
        /// to zoom.
        /// </summary>
        public bool PanMode
        {
            get
            {
                return editStatus == EEditStatus.pan;
            }
            set
            {
                // Setting a value equal to the current state does nothing and raises no
                // notifications, so turning pan off while in zoom mode leaves zoom untouched.
                if (value != PanMode)
                {
                    if (value == true)
                    {
                        editStatus = EEditStatus.pan;
                    }
                    else
                    {
                        editStatus = EEditStatus.select;
                    }
                    // All four mode properties derive from the same editStatus field, so each must
                    // be re-announced for bound toggles to stay mutually exclusive.
                    OnPropertyChanged("PanMode");
                    OnPropertyChanged("EditStatus");
                    OnPropertyChanged("SelectMode");
                    OnPropertyChanged("ZoomMode");
                }
            }
        }

        /// <summary>
        /// Zoom on/off view over editStatus, mirroring PanMode: true selects zoom, false returns to
        /// select.
        /// </summary>
        public bool ZoomMode
        {
            get
            {
                return editStatus == EEditStatus.zoom;
            }
            set
            {
                // As with PanMode, only a real change of state touches editStatus; clearing zoom
                // while panning is ignored.
                if (value != ZoomMode)
                {
                    if (value == true)
                    {
                        editStatus = EEditStatus.zoom;
                    }
                    else
                    {
                        editStatus = EEditStatus.select;
                    }
                    // Re-announces every mode, because entering or leaving zoom also changes what
                    // PanMode, SelectMode and EditStatus report.
                    OnPropertyChanged("PanMode");
                    OnPropertyChanged("EditStatus");
                    OnPropertyChanged("SelectMode");
                    OnPropertyChanged("ZoomMode");
                }
            }
        }
        #endregion


        #region operations
        /// <summary>
        /// The control's Tag must hold its SynopticObjectViewModel, because the direct cast fails
        /// for any other type. The new menu is stored on both the control and that view model. The
        /// log flag only decides whether the Object Log entry is shown.
        /// </summary>
        public void DBCreateContextMenu(UserControl obj, bool log = false)
        {
            SynopticObjectViewModel soVm = (SynopticObjectViewModel)obj.Tag;
            ContextMenu cm = new ContextMenu();
            obj.ContextMenu = cm;
            soVm.ObjectContextMenu = cm;
            // Runs DBFirePropertiesForMenu whenever the menu loads, so that the bound flags such
            // as IsGroupEnabled are re-announced before the items are shown.
            cm.Loaded += new RoutedEventHandler(menu_cm_Loaded);

            // PlacementTarget must be set before the builders below run, since each receives
            // cm.PlacementTarget as the command target for its generated items; set later, they
            // would get null.
            cm.PlacementTarget = obj;
            #region views
            MenuItem mi_v = DBCreateViewsMenuItem(cm.PlacementTarget);
            mi_v.CommandTarget = cm.PlacementTarget;
            cm.Items.Add(mi_v);
            #endregion

            Separator sep = new Separator();
            sep = new Separator();
            // The separator copies the View item's Visibility, so when View collapses for lack of
            // items the separator disappears with it.
            Binding b_visibility = new Binding();
            b_visibility.Source = mi_v;
            b_visibility.Path = new PropertyPath("Visibility");
            sep.SetBinding(ContextMenu.VisibilityProperty, b_visibility);
            cm.Items.Add(sep);

            #region functions
            // The Functions and Groups items get the object control as CommandTarget; their
            // children bind to their nearest MenuItem ancestor's CommandTarget and so inherit this
            // value.
            MenuItem mi_func = DBCreateFunctionsMenuItem(cm.PlacementTarget);
            mi_func.CommandTarget = cm.PlacementTarget;
            cm.Items.Add(mi_func);

            #endregion


            #region groups
            MenuItem mi_groups = DBCreateGroupsMenuItem(cm.PlacementTarget);
            mi_groups.CommandTarget = cm.PlacementTarget;
            cm.Items.Add(mi_groups);
            #endregion

            MenuItem mi_log = new MenuItem();

 
            // The log submenu exists in every menu but is collapsed unless log was requested, so
            // its Erase/Read commands are reachable only for logged objects.
            if (log)
                mi_log.Visibility = Visibility.Visible;
            else
                mi_log.Visibility = Visibility.Collapsed ;
           
            mi_log.Header = "Object Log";
            MenuItem mi_erase = new MenuItem();
            mi_erase.Header = "Erase";
            mi_erase.Command = NorroViaCommands.LogResetCommand;
            mi_log.Items.Add(mi_erase);
            // The variable is reused for the second child; the first item is already in
            // mi_log.Items, so reassigning does not remove it.
            mi_erase = new MenuItem();
            mi_erase.Header = "Read";
            mi_erase.Command = NorroViaCommands.LogReadCommand;
            mi_log.Items.Add(mi_erase);

            cm.Items.Add(mi_log);

            #region properties
            MenuItem mi_open = new MenuItem();
            mi_open.Header = "Properties";
            mi_open.Command = NorroViaCommands.PropertiesShowCommand;
            // The Properties command receives the control itself, not its view model, as
            // parameter.
            mi_open.CommandParameter = obj;
            mi_open.CommandTarget = cm.PlacementTarget;
            System.Windows.Controls.Image openicon = new System.Windows.Controls.Image();
            // Icons use resource references, so they resolve from the application's resources by
            // key at run time and follow resource changes.
            openicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "properties");

            mi_open.Icon = openicon;
            cm.Items.Add(mi_open);

            #endregion
        }

        /// <summary>
        /// Handler wired in DBCreateContextMenu; it ignores sender and args and only refreshes the
        /// properties the menu is bound to.
        /// </summary>
        private void menu_cm_Loaded(object sender, RoutedEventArgs e)
        {
            DBFirePropertiesForMenu();
        }
        /// <summary>
        /// Builds a single item that opens the group detail for soVm. Its command target is bound
        /// to the PlacementTarget of the nearest enclosing ContextMenu, so it resolves only once
        /// the item is placed inside one.
        /// </summary>
        public MenuItem DBCreateOpenGroupEqMenuItem(SynopticObjectViewModel soVm)
        {
            MenuItem mi_opengroupeq = null;
            Binding b_cmdtarget = new Binding();
            b_cmdtarget.Path = new PropertyPath("PlacementTarget");
            b_cmdtarget.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);
            mi_opengroupeq = new MenuItem();
            mi_opengroupeq.Header = "Open Group Eq";
            mi_opengroupeq.Command = NorroViaCommands.OpenGroupDetailCommand;
            mi_opengroupeq.CommandParameter = soVm;
            mi_opengroupeq.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
            return mi_opengroupeq;

        }

        /// <summary>
        /// Builds the Groups submenu: New, Assign to: (a list generated from the selection) and
        /// Remove from Current. With menuAsContainer true, the top item gets neither the
        /// IsGroupEnabled binding nor an icon, and is left always enabled.
        /// </summary>
        public MenuItem DBCreateGroupsMenuItem(IInputElement commandTarget, bool menuAsContainer = false)
        {
            System.Windows.Controls.Image groupicon = null;
            GroupsCustomListNameConverter groupNameConverter = new GroupsCustomListNameConverter();

            Binding b_group_isenabled = new Binding();
            b_group_isenabled.Source = this;
            b_group_isenabled.Path = new PropertyPath("IsGroupEnabled");
            Binding b_areGroupsAssigned = new Binding();
            b_areGroupsAssigned.Source = this;
            b_areGroupsAssigned.Path = new PropertyPath("AreGroupsAssigned");
            Binding b_areGroupsAssignedOnSelection = new Binding();
            b_areGroupsAssignedOnSelection.Source = this;
            b_areGroupsAssignedOnSelection.Path = new PropertyPath("AreGroupsAssignedOnSelection");
            // Children resolve their command target from the first MenuItem above them, which is
            // the Groups item whose CommandTarget the caller sets.
            Binding b_cmdtarget = new Binding();
            b_cmdtarget.Path = new PropertyPath("CommandTarget");
            b_cmdtarget.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(MenuItem), 1);

            MenuItem mi_groups = null;
            MenuItem mi_groupsnew = null;
            MenuItem mi_groupsassign = null;
            MenuItem mi_groupsremove = null;
            Separator sep = null;

            mi_groups = new MenuItem();
            mi_groups.Header = "Groups";
            if (!menuAsContainer)
            {
                mi_groups.SetBinding(MenuItem.IsEnabledProperty, b_group_isenabled);
                groupicon = new System.Windows.Controls.Image();
                groupicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "group");
                mi_groups.Icon = groupicon;
            }

            mi_groupsnew = new MenuItem();
            mi_groupsnew.Header = "New";
            mi_groupsnew.Command = NorroViaCommands.DynamicNewGroupCommand;
            mi_groupsnew.SetBinding(MenuItem.IsEnabledProperty, b_group_isenabled);
            // New is enabled by IsGroupEnabled; its handler is DBDynamicNewGroupCommandExecuted
            // once registered on the target.
            mi_groupsnew.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
            mi_groups.Items.Add(mi_groupsnew);
            groupicon = new System.Windows.Controls.Image();
            groupicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "plus");
            mi_groupsnew.Icon = groupicon;

            sep = new Separator();
            mi_groups.Items.Add(sep);

            mi_groupsassign = new MenuItem();
            mi_groupsassign.Header = "Assign to:";
            mi_groupsassign.SetBinding(MenuItem.IsEnabledProperty, b_areGroupsAssigned);
            mi_groupsassign.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
            mi_groups.Items.Add(mi_groupsassign);

            Binding b_groupassign_isenabled = new Binding();
            b_groupassign_isenabled.Source = mi_groupsassign;
            b_groupassign_isenabled.Path = new PropertyPath("HasItems");
            // Setting IsEnabled again replaces the AreGroupsAssigned binding above, so Assign to:
            // is enabled exactly when it holds at least one generated entry.
            mi_groupsassign.SetBinding(MenuItem.IsEnabledProperty, b_groupassign_isenabled);

            Binding b_groupas_items = new Binding();
            b_groupas_items.Source = this;
            b_groupas_items.Path = new PropertyPath("Selection");
            b_groupas_items.Converter = groupNameConverter;
            // The converter receives a two-element array, command first, then command target; the
            // order must match what GroupsCustomListNameConverter reads.
            object[] param = { NorroViaCommands.ChooseGroupCommand, commandTarget };
            b_groupas_items.ConverterParameter = param;
            // Items are regenerated from Selection each time that property reports a change.
            mi_groupsassign.SetBinding(MenuItem.ItemsSourceProperty, b_groupas_items);

            sep = new Separator();
            mi_groups.Items.Add(sep);

            mi_groupsremove = new MenuItem();
            mi_groupsremove.Header = "Remove from Current";
            mi_groupsremove.Command = NorroViaCommands.ChooseGroupCommand;
            // Removal reuses ChooseGroupCommand with a group built from (null, 0);
            // DBChooseGroupCommandExecuted copies that object's Group onto every selected object.
            mi_groupsremove.CommandParameter = new SynopticObjectGroup(null, 0);
            mi_groupsremove.SetBinding(MenuItem.IsEnabledProperty, b_areGroupsAssignedOnSelection);
            mi_groupsremove.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
            mi_groups.Items.Add(mi_groupsremove);
            groupicon = new System.Windows.Controls.Image();
            groupicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "minus");
            mi_groupsremove.Icon = groupicon;

            return mi_groups;
        }

        /// <summary>
        /// Assigns the chosen group number to every selected object. A parameter that is not a
        /// SynopticObjectGroup, including null, is ignored silently.
        /// </summary>
        public void DBChooseGroupCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SynopticObjectGroup sog = e.Parameter as SynopticObjectGroup;
            if (sog != null)
                foreach (SynopticObjectViewModel s in Selection)
                {
                    s.Group = sog.Group;
                }
        }

        /// <summary>
        /// Moves the selection into the lowest free group and opens it. Candidates run from 1 to
        /// TOT_GROUPS - 1, so 0 and TOT_GROUPS itself are never chosen. Example: with groups 1 and
        /// 2 in use and 3 empty, the selection becomes group 3. If every candidate is used, nothing
        /// changes and no group opens.
        /// </summary>
        public void DBDynamicNewGroupCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            for (int groupIndex = 1; groupIndex < ApplicationModel.TOT_GROUPS; groupIndex++)
            {
                // The count covers all objects in ObjList, including the selected ones, so a group
                // whose only members are the selection still counts as occupied.
                int num = SynopticDataSource.ObjList.Count(x => x.Group == groupIndex);
                if (num == 0)
                {
                    foreach (SynopticObjectViewModel s in Selection)
                    {
                        s.Group = groupIndex;
                    }
                    OpenGroup(groupIndex);
                    break;
                }
            }
        }

        /// <summary>
        /// Earlier layout of the Functions menu: a New submenu offering Master, Curve and Tilt,
        /// plus Add To Current. Command targets bind to the enclosing ContextMenu's PlacementTarget
        /// rather than to a parent MenuItem.
        /// </summary>
        public MenuItem DBCreateFunctionsMenuItem_old(SynopticObjectViewModel soVm)
        {
            MenuItem mi_groupseq = null;
            MenuItem mi_groupeqnew = null;
            MenuItem mi_groupeqnewsubmod = null;
            MenuItem mi_groupeqassign = null;

            Binding b_algogroupeq_isenabled = new Binding();
            b_algogroupeq_isenabled.Source = this;
            b_algogroupeq_isenabled.Path = new PropertyPath("IsFuncEnabled");
            Binding b_cmdtarget = new Binding();
            b_cmdtarget.Path = new PropertyPath("PlacementTarget");
            b_cmdtarget.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);
            mi_groupseq = new MenuItem();
            mi_groupseq.Header = "Functions";
            mi_groupseq.SetBinding(MenuItem.IsEnabledProperty, b_algogroupeq_isenabled);

            mi_groupeqnew = new MenuItem();
            mi_groupeqnew.Header = "New";
            mi_groupseq.Items.Add(mi_groupeqnew);

                mi_groupeqnewsubmod = new MenuItem();
                mi_groupeqnewsubmod.Header = "Master";
                mi_groupeqnewsubmod.Command = NorroViaCommands.AlgoNewCommand;
                mi_groupeqnewsubmod.CommandParameter = AlgorithmDataSource.EAlgoKind.MASTER;
                mi_groupeqnewsubmod.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
                mi_groupeqnew.Items.Add(mi_groupeqnewsubmod);

                mi_groupeqnewsubmod = new MenuItem();
                mi_groupeqnewsubmod.Header = "Curve";
                mi_groupeqnewsubmod.Command = NorroViaCommands.AlgoNewCommand;
                mi_groupeqnewsubmod.CommandParameter = AlgorithmDataSource.EAlgoKind.CURVE;
                mi_groupeqnewsubmod.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
                mi_groupeqnew.Items.Add(mi_groupeqnewsubmod);

                mi_groupeqnewsubmod = new MenuItem();
                mi_groupeqnewsubmod.Header = "Tilt";
                mi_groupeqnewsubmod.Command = NorroViaCommands.AlgoNewCommand;
                mi_groupeqnewsubmod.CommandParameter = AlgorithmDataSource.EAlgoKind.TILT;
                mi_groupeqnewsubmod.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
                mi_groupeqnew.Items.Add(mi_groupeqnewsubmod);

            mi_groupeqassign = new MenuItem();
            mi_groupeqassign.Header = "Add To Current";
            // Add To Current sets no CommandParameter, so DBAlgoAddToCommandExecuted would receive
            // a null view model from this item.
            mi_groupeqassign.Command = NorroViaCommands.AlgoAddToCommand;
            mi_groupeqassign.SetBinding(MenuItem.CommandTargetProperty, b_cmdtarget);
            mi_groupseq.Items.Add(mi_groupeqassign);

            return mi_groupseq;

        }

        /// <summary>
        /// Builds the View submenu, whose entries are generated entirely by
        /// ViewsMenuItemsMultiConverter; the item hides itself when nothing is generated.
        /// </summary>
        private MenuItem DBCreateViewsMenuItem(IInputElement commandTarget)
        {

            MenuItem mi_views = null;
            mi_views = new MenuItem();
            mi_views.Header = "View";
            VisibilityConverter hidden2collapsed = new VisibilityConverter();
            // Collapse is set so that the converter yields Collapsed instead of Hidden for an
            // empty list, and the item takes no space in the menu.
            hidden2collapsed.Collapse = true;

            Binding b_visibility = new Binding();
            b_visibility.Source = mi_views;
            b_visibility.Path = new PropertyPath("HasItems");
            b_visibility.Mode = BindingMode.OneWay;
            b_visibility.Converter = hidden2collapsed;
            // The binding source is the item itself, so its visibility follows its own HasItems.
            mi_views.SetBinding(ContextMenu.VisibilityProperty, b_visibility);
            System.Windows.Controls.Image viewicon = new System.Windows.Controls.Image();
            viewicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "view");
            mi_views.Icon = viewicon;

            // A MultiBinding regenerates the entries whenever either the algorithm list or the
            // selection reports a change.
            MultiBinding am = new MultiBinding();
            Binding b_alginst = new Binding();
            b_alginst.Source = this;
            b_alginst.Path = new PropertyPath("AlgoViewModelList");
            Binding b_selection = new Binding();
            b_selection.Source = this;
            b_selection.Path = new PropertyPath("Selection");
            // Five-element parameter whose positions the converter relies on: mode tag, an empty
            // slot, the view command, the group-detail command and the command target.
            object[] param = { "view", null, NorroViaCommands.AlgoView, NorroViaCommands.OpenGroupDetailCommand, commandTarget };
            am.Bindings.Add(b_alginst);
            am.Bindings.Add(b_selection);
            am.Converter = new ViewsMenuItemsMultiConverter();
            am.ConverterParameter = param;
            mi_views.SetBinding(ItemsControl.ItemsSourceProperty, am);

            return mi_views;
        }

        /// <summary>
        /// Builds the Functions submenu with one child per algorithm kind, in the order Masters,
        /// Curves, Tilts, 2nd Eq. menuAsContainer has the same meaning as in
        /// DBCreateGroupsMenuItem.
        /// </summary>
        public MenuItem DBCreateFunctionsMenuItem(IInputElement commandTarget, bool menuAsContainer = false) 
        {
            MenuItem mi_algos = null;
            MenuItem mi_masters = null;
            MenuItem mi_curves = null;
            MenuItem mi_tilts = null;
            MenuItem mi_eqs = null;
            Binding b_algos_isenabled = new Binding();

            b_algos_isenabled.Source = this;
            b_algos_isenabled.Path = new PropertyPath("IsFuncEnabled");
            Binding b_areAlgosAssigned = new Binding();
            b_areAlgosAssigned.Source = this;
            b_areAlgosAssigned.Path = new PropertyPath("AreFuncsAssigned");
            Binding b_areAlgosAssignedOnSelection = new Binding();
            b_areAlgosAssignedOnSelection.Source = this;
            b_areAlgosAssignedOnSelection.Path = new PropertyPath("AreFuncsAssignedOnSelection");
            // Declared for children that bind to a parent MenuItem's CommandTarget; the per-kind
            // items below get commandTarget directly instead.
            Binding b_cmdtarget = new Binding();
            b_cmdtarget.Path = new PropertyPath("CommandTarget");
            b_cmdtarget.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(MenuItem), 1);
            mi_algos = new MenuItem();
            mi_algos.Header = "Functions";
            if (!menuAsContainer)
            {
                mi_algos.SetBinding(MenuItem.IsEnabledProperty, b_algos_isenabled);
                System.Windows.Controls.Image algoicon = new System.Windows.Controls.Image();
                algoicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "algorithm");
                mi_algos.Icon = algoicon;
            }


            // Each call builds an independent subtree, so all four kinds share the layout defined
            // in dBCreateSpecFuncMenuItem.
            mi_masters = dBCreateSpecFuncMenuItem(AlgorithmDataSource.EAlgoKind.MASTER, commandTarget);
            mi_curves = dBCreateSpecFuncMenuItem(AlgorithmDataSource.EAlgoKind.CURVE, commandTarget);
            mi_tilts = dBCreateSpecFuncMenuItem(AlgorithmDataSource.EAlgoKind.TILT, commandTarget);
            mi_eqs = dBCreateSpecFuncMenuItem(AlgorithmDataSource.EAlgoKind.EQ, commandTarget);
            mi_algos.Items.Add(mi_masters);
            mi_algos.Items.Add(mi_curves);
            mi_algos.Items.Add(mi_tilts);
            mi_algos.Items.Add(mi_eqs);

            return mi_algos;


        }

        /// <summary>
        /// Builds one kind's submenu: New, Assign to: and Remove from:, the last two filled from
        /// AlgoViewModelList and Selection. SUBCURVE throws NotSupportedException, and any kind not
        /// named in the switch gets an empty header.
        /// </summary>
        private MenuItem dBCreateSpecFuncMenuItem(AlgorithmDataSource.EAlgoKind algoKind, IInputElement commandTarget)
        {
            System.Windows.Controls.Image algoicon = null;
            object[] param = null;

            MenuItem mi_funcs = null;
            MenuItem mi_funcnew = null;
            MenuItem mi_funcassign = null;
            MenuItem mi_funcremove = null;
            Separator sep = null;
            // kindAlgoList, kindAlgoOnSelectionConverter, b_klinst and b_selection are set up here but
            // never attached to any item.
            KindAlgoInListConverter kindAlgoList = new KindAlgoInListConverter();
            KindAlgoOnSelectionConverter kindAlgoOnSelectionConverter = new KindAlgoOnSelectionConverter();
            AlgoCustomListNameMultiConverter algoCustomNameConverter = new AlgoCustomListNameMultiConverter();
            CheckAlgoFilterConverter checkAlgoFilterConverter = new CheckAlgoFilterConverter();
            // The whole kind submenu is enabled according to CheckAlgoFilterConverter applied to
            // the selection with this kind as parameter.
            Binding b_enabled = new Binding();
            b_enabled.Source = this;
            b_enabled.Path = new PropertyPath("Selection");
            b_enabled.Converter = checkAlgoFilterConverter;
            b_enabled.ConverterParameter = algoKind;

            Binding b_klinst = new Binding();
            b_klinst.Source = this;
            b_klinst.Path = new PropertyPath("AlgoViewModelList");
            b_klinst.Converter = kindAlgoList;
            b_klinst.ConverterParameter = algoKind;
            Binding b_selection = new Binding();
            b_selection.Source = this;
            b_selection.Path = new PropertyPath("Selection");
            b_selection.Converter = kindAlgoOnSelectionConverter;
            b_selection.ConverterParameter = algoKind;

            Binding b_hasitems = null;
            Binding b_klinstasg = null;
            Binding b_selectionasg = null;
            MultiBinding mb_itemsource = null;

            string klabel = "";
            switch (algoKind)
            {
                case AlgorithmDataSource.EAlgoKind.CURVE:
                    klabel = "Curves";
                    break;
                case AlgorithmDataSource.EAlgoKind.MASTER:
                    klabel = "Masters";
                    break;
                case AlgorithmDataSource.EAlgoKind.TILT:
                    klabel = "Tilts";
                    break;
                case AlgorithmDataSource.EAlgoKind.EQ:
                    klabel = "2nd Eq";
                    break;
                case AlgorithmDataSource.EAlgoKind.SUBCURVE:
                    throw new NotSupportedException();
            }

            mi_funcs = new MenuItem();
            mi_funcs.Header = klabel;

            mi_funcs.SetBinding(MenuItem.IsEnabledProperty, b_enabled);
            // Set directly rather than through a binding, so every child uses the target passed
            // in, whatever menu the item ends up in.
            mi_funcs.CommandTarget = commandTarget;


            mi_funcnew = new MenuItem();
            mi_funcnew.Header = "New";
            mi_funcnew.Command = NorroViaCommands.AlgoNewCommand;
            // The kind is the command parameter, which DBAlgoNewCommandExecuted casts back to
            // EAlgoKind.
            mi_funcnew.CommandParameter = algoKind;
            mi_funcnew.CommandTarget = commandTarget;
            algoicon = new System.Windows.Controls.Image();
            algoicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "plus");
            mi_funcnew.Icon = algoicon;

            mi_funcs.Items.Add(mi_funcnew);

            sep = new Separator();
            mi_funcs.Items.Add(sep);

            mi_funcassign = new MenuItem();
            mi_funcassign.Header = "Assign to:";
            b_hasitems = new Binding();
            b_hasitems.Source = mi_funcassign;
            b_hasitems.Path = new PropertyPath("HasItems");
            // Assign to: is enabled only while its generated list is non-empty.
            mi_funcassign.SetBinding(MenuItem.IsEnabledProperty, b_hasitems);

            // Four-element parameter: mode tag, kind, the command the generated entries raise, and
            // their target. Only the tag and the command differ between the assign and remove
            // lists.
            param = new object[] { "addto", algoKind, NorroViaCommands.AlgoAddToCommand, commandTarget };
            mb_itemsource = new MultiBinding();
            b_klinstasg = new Binding();
            b_klinstasg.Source = this;
            b_klinstasg.Path = new PropertyPath("AlgoViewModelList");

            b_selectionasg = new Binding();
            b_selectionasg.Source = this;
            b_selectionasg.Path = new PropertyPath("Selection");

            // The child binding order (algorithm list, then selection) is the order of the values
            // the multi-converter receives.
            mb_itemsource.Bindings.Add(b_klinstasg);
            mb_itemsource.Bindings.Add(b_selectionasg);
            mb_itemsource.Converter = algoCustomNameConverter;
            mb_itemsource.ConverterParameter = param;
            mi_funcassign.SetBinding(MenuItem.ItemsSourceProperty, mb_itemsource);

            mi_funcs.Items.Add(mi_funcassign);

            sep = new Separator();
            mi_funcs.Items.Add(sep);

            mi_funcremove = new MenuItem();
            mi_funcremove.Header = "Remove from:";
            b_hasitems = new Binding();
            b_hasitems.Source = mi_funcremove;
            b_hasitems.Path = new PropertyPath("HasItems");
            mi_funcremove.SetBinding(MenuItem.IsEnabledProperty, b_hasitems);

            algoicon = new System.Windows.Controls.Image();
            algoicon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "minus");
            mi_funcremove.Icon = algoicon;


            // Same converter instance and sources as the assign list; the "removefrom" tag and
            // AlgoRemoveFromCommand select the removal entries.
            param = new object[] { "removefrom", algoKind, NorroViaCommands.AlgoRemoveFromCommand, commandTarget };
            // Separate Binding and MultiBinding instances are built for the second list instead of
            // reusing the ones already applied above.
            mb_itemsource = new MultiBinding();
            b_klinstasg = new Binding();
            b_klinstasg.Source = this;
            b_klinstasg.Path = new PropertyPath("AlgoViewModelList");

            b_selectionasg = new Binding();
            b_selectionasg.Source = this;
            b_selectionasg.Path = new PropertyPath("Selection");

            mb_itemsource.Bindings.Add(b_klinstasg);
            mb_itemsource.Bindings.Add(b_selectionasg);
            mb_itemsource.Converter = algoCustomNameConverter;
            mb_itemsource.ConverterParameter = param;
            mi_funcremove.SetBinding(MenuItem.ItemsSourceProperty, mb_itemsource);

            mi_funcs.Items.Add(mi_funcremove);

            return mi_funcs;
        }

        /// <summary>
        /// Casts the parameter directly, so a null or non-EAlgoKind parameter throws instead of
        /// being ignored.
        /// </summary>
        public void DBAlgoNewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AlgorithmDataSource.EAlgoKind algoKind = (AlgorithmDataSource.EAlgoKind)e.Parameter;
            AlgoNew(algoKind);
        }
        /// <summary>
        /// Always allows creation; AlgoNewCommand is never disabled by its binding.
        /// </summary>
        public void DBAlgoNewCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// The as-cast turns a missing or wrong-typed parameter into null, and that null is passed
        /// on to AlgoAddTo unchecked.
        /// </summary>
        public void DBAlgoAddToCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AlgorithmViewModel avm = e.Parameter as AlgorithmViewModel;
            AlgoAddTo(avm);
        }

        public void DBAlgoRemoveFromCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AlgorithmViewModel avm = e.Parameter as AlgorithmViewModel;
            AlgoRemoveFrom(avm);
        }

        /// <summary>
        /// Opens the detail of the chosen algorithm; a missing or wrong-typed parameter is ignored.
        /// </summary>
        public void DBAlgoViewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AlgorithmViewModel avm = e.Parameter as AlgorithmViewModel;
            if (avm != null)
            {
                avm.openAlgoDetail();
            }
        }

        /// <summary>
        /// Forwards the raw, untyped parameter; any type check is left to KinAlgoRemoveFrom.
        /// </summary>
        public void DBKindAlgoRemoveFromCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            KinAlgoRemoveFrom(e.Parameter);
        }

        #endregion

        /// <summary>
        /// True only when the selection is non-empty and every object shares the TypeID of the
        /// first. Example: TypeIDs A, A, B keep 2 of 3 objects, so the result is false.
        /// </summary>
        internal bool CheckSelectionType()
        {
            if (Selection.Count == 0)
                return false;
            List<SynopticObjectViewModel> filtered = Selection.FindAll(x => x.TypeID == Selection[0].TypeID);
            if (filtered.Count == Selection.Count)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Registers the handlers for every command the generated menus raise, so it must run on
        /// each control used as a command target. Each call appends fifteen bindings and leaves any
        /// already on obj in place.
        /// </summary>
        public void CommandBindingsUpdate(UserControl obj)
        {
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.OpenDetailCommand, OpenDetailCommandExecuted));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.ShowDifferenciesCommand, ShowDifferenciesCommandExecuted, ShowDifferenciesCommandCanExecute));
            // Group detail, Show differences, IgnoreToggle and SwitchToRegistered have CanExecute
            // handlers, so WPF greys out items using them when those return false. Bindings
            // without one count as always executable.
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.OpenGroupDetailCommand, OpenGroupDetailCommandExecuted, OpenGroupDetailCommandCanExecute));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.ChooseGroupCommand, DBChooseGroupCommandExecuted));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.AlgoNewCommand, DBAlgoNewCommandExecuted, DBAlgoNewCommandCanExecute));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.AlgoAddToCommand, DBAlgoAddToCommandExecuted));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.AlgoRemoveFromCommand, DBAlgoRemoveFromCommandExecuted));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.KindAlgoRemoveFromCommand, DBKindAlgoRemoveFromCommandExecuted));
            obj.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, SelectionCopyExecuted, SelectionCopyCanExecute));
            obj.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, SelectionPasteExecuted, SelectionPasteCanExecute));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.PropertiesShowCommand, PropertiesShowExeceuted));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.IgnoreToggleCommand, IgnoreToggleExecuted, IgnoreToggleCanExecute));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.SiwtchToRegistered, SwitchToRegisteredExecuted, SwitchToRegisteredCanExecute));
            // The log commands ignore sender and args and act on this view model, regardless of
            // which object's menu raised them.
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.LogReadCommand, (s, e) => LogTableView()));
            obj.CommandBindings.Add(new CommandBinding(NorroViaCommands.LogResetCommand, (s, e) => LogTableErase()));
        }
    }

}
