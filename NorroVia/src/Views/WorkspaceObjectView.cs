/*
 * Base control for an object drawn on the synoptic workspace canvas. When the template is applied,
 * OnApplyTemplate wires the named template parts in a fixed sequence. First come the fault button
 * visibility and the solo tooltip. Then it removes the outer border's effect, builds the right and
 * left icon panels, binds canvas position and z-order to the view model, calls the optional
 * AddMouseHandler hook, and builds the context menu. The Functions submenu's Add To and Remove
 * From lists are rebuilt each time the menu opens, so they follow the selection held by the
 * application's SynopticViewModel. Subclasses restyle through DefaultStyleKey and may override
 * UserControlCreated.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using NorroVia.ViewModels;
using System.Windows.Controls.Primitives;
using NorroVia.Converters;
using System.Windows.Markup;

namespace NorroVia.Views
{
    public class WorkspaceObjectView : Control
    {
        public delegate void AddMouseHandlerDel(Control arg);
        /// <summary>
        /// Optional hook set from outside; OnApplyTemplate calls it with this control after the
        /// position bindings exist, and RestoreControlBinding calls it again.
        /// </summary>
        public AddMouseHandlerDel AddMouseHandler = null;
        public delegate void ObjectCreatedDel(Control arg);
        public ObjectCreatedDel ObjectCreated = null;
        
        /// <summary>
        /// Points the default style key at this type, so the theme style for WorkspaceObjectView
        /// supplies the template whose named parts the methods below look up.
        /// </summary>
        static WorkspaceObjectView ()
        {
            DefaultStyleKeyProperty.OverrideMetadata (typeof(WorkspaceObjectView), new
                FrameworkPropertyMetadata(typeof(WorkspaceObjectView)));
        }
        public override void OnApplyTemplate()
        {
            // Template parts are wired first. The context menu comes last and reads the view model
            // from Tag rather than DataContext.
            CreateFaultBinding();
            SoloPopupManagement();
            DropShadowRemove();
            UserControlCreated();
            UserControlCreateBinding();
            if (AddMouseHandler != null)
                AddMouseHandler(this);
            CreateIxvalinContextMenu();
        }
        /// <summary>
        /// Adds a tooltip describing the solo modifiers; templates without a soloButton part are
        /// left unchanged.
        /// </summary>
        private void SoloPopupManagement()
        {
            FrameworkElement soloButton = (FrameworkElement)this.Template.FindName("soloButton", this);
            if (soloButton != null)
                soloButton.ToolTip = "ctrl-click to multi solo, alt-click to group solo";        
        }
        /// <summary>
        /// Binds the fault button's own Visibility to its own IsChecked through
        /// FaultVisibilityConverter, so the button shows or hides with its checked state; the
        /// source is the button, not the DataContext.
        /// </summary>
        private void CreateFaultBinding()
        {
            FrameworkElement faultButton = (FrameworkElement)this.Template.FindName("faultButton", this);
            if (faultButton != null)
            {
                Binding b = new Binding();
                b.Source = faultButton;
                b.Mode = BindingMode.OneWay;
                b.Path = new PropertyPath("IsChecked");
                b.Converter = new FaultVisibilityConverter();
                faultButton.SetBinding(VisibilityProperty,b);
            }
        }
        /// <summary>
        /// Bindings on extBorder's Effect are cleared before the effect value itself is cleared, so
        /// the effect stops tracking its sources. The method also binds the tb_stringID background
        /// to the inherited DataContext's Selected property through SelectedBrushConverter.
        /// </summary>
        private void DropShadowRemove()
        {
            UIElement shadow = (UIElement)this.Template.FindName("extBorder", this);
            if (shadow != null)
            {
                if (shadow.Effect != null)
                {
                    BindingOperations.ClearAllBindings(shadow.Effect);
                    shadow.ClearValue(UIElement.EffectProperty);
                }
            }
            TextBlock tb = (TextBlock)this.Template.FindName("tb_stringID", this);
            if (tb != null)
            {
                Binding b = new Binding();
                b.Path = new PropertyPath("Selected");
                b.Converter = new SelectedBrushConverter();
                tb.SetBinding(TextBlock.BackgroundProperty, b);
            }
        }
        /// <summary>
        /// Adds icon overlays to the ObjCanvas part. The right-side IconManagerView gets match,
        /// algorithm, ignore and override icons, and a separate ignore overlay is added. The
        /// left-side manager gets a firmware icon. Each manager is built only when FindName does
        /// not return an existing one by its name.
        /// </summary>
        public virtual void UserControlCreated()
        {
            // Without a SynopticObjectViewModel DataContext, or without an ObjCanvas part, no
            // icons are added.
            SynopticObjectViewModel sovm = this.DataContext as SynopticObjectViewModel;
            if (sovm == null)
                return;

            // Measuring with unbounded size fills DesiredSize, which is used below to place the
            // right manager against the control's right edge.
            Measure(new Size(Double.MaxValue, Double.MaxValue));
            UserControls.IconManagerView manager = null;
            UserControls.IconManagerView manager2 = null;
            ContentControl rightIcon = null;
            FrameworkElement par = (FrameworkElement)this.Template.FindName("ObjCanvas", this);
            
            if (par != null)
            {
                manager = (UserControls.IconManagerView)par.FindName("RightIconManager");
                manager2 = (UserControls.IconManagerView)par.FindName("LeftIconManager");
            }
            else
                return;

            if (manager == null)
            {

                manager = new UserControls.IconManagerView();
                manager.Name = "RightIconManager";
                // If the new manager has no IconsPanel, the right-side icons, the ignore overlay
                // and the manager itself are all skipped.
                StackPanel iconsPanel = manager.FindName("IconsPanel") as StackPanel;
                if (iconsPanel != null)
                {
                    iconsPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                    Binding b = new Binding();
                    Binding b2 = new Binding();

                    ContentControl cc = new ContentControl();
                    ContentControl cc2 = new ContentControl();


                    //Matching Icon
                    if (sovm.AddMatchIconToImagesPanel)
                    {
                        b.Path = new PropertyPath("Matched");
                        b.Converter = new MatchIconConverter();
                        cc.SetBinding(ContentControl.ContentProperty, b);
                        b = new Binding();
                        b.Path = new PropertyPath("MatchedTooltipString");
                        cc.SetBinding(FrameworkElement.ToolTipProperty, b);
                        iconsPanel.Children.Add(cc);
                    }

                    //Algorithm Icon
                    b = new Binding();
                    b.Path = new PropertyPath("AlgorithmStatus");
                    b.Converter = new AlgoIconConverter();
                    cc2.SetBinding(ContentControl.ContentProperty, b);
                    cc2.Margin = new Thickness(0, 2, 0, 0);
                    cc2.ToolTip = "One or more functions applied to this object";
                    iconsPanel.Children.Add(cc2);

                    //Ignored Icon
                    cc = new ContentControl();
                    b = new Binding();
                    b.Path = new PropertyPath("Ignore");
                    b.Converter = new IgnoreIcon2Converter();
                    cc.SetBinding(ContentControl.ContentProperty, b);
                    cc.ToolTip = "Ignored";
                    // The top margin of -24 shifts this icon 24 units up from where the panel
                    // would place it.
                    cc.Margin = new Thickness(0, -24, 0, 0);
                    iconsPanel.Children.Add(cc);

                    // A second ignore indicator, sized to the control's Width and Height with
                    // negative margins that extend it past the edges. It goes straight onto the
                    // canvas, not into the icon panel.
                    rightIcon = new ContentControl();
                    b2 = new Binding();
                    b2.Path = new PropertyPath("Ignore");
                    b2.Converter = new IgnoreIconConverter();
                    rightIcon.SetBinding(ContentControl.ContentProperty, b2);
                    rightIcon.ToolTip = "Ignored";
                    rightIcon.Width = this.Width;
                    rightIcon.Height = this.Height;
                    rightIcon.Margin = new Thickness(-4, -4, -20, -4);
                    cc = new ContentControl();
                    b = new Binding();
                    b.Path = new PropertyPath("OverrideStatus");
                    b.Converter = new OverrideIconConverter();
                    // The override converter receives "icon" as its parameter.
                    b.ConverterParameter = "icon";
                    cc.SetBinding(ContentControl.ContentProperty, b);
                    cc.ToolTip = "Object In Bypass Override";
                    cc.Margin = new Thickness(0, 2, 0, 0);
                    iconsPanel.Children.Add(cc);

                    (par as Canvas).Children.Add(rightIcon);

                    (par as Canvas).Children.Add(manager);
                    // Aligns the manager's right edge with the control's: with DesiredSize.Width
                    // 120 and a manager Width of 20, its left is 100.
                    Canvas.SetLeft(manager, DesiredSize.Width - manager.Width);

                }
            }

            if (manager2 == null)
            {
                manager2 = new UserControls.IconManagerView();
                manager2.Name = "LeftIconManager";
                StackPanel iconsPanel = manager2.FindName("IconsPanel") as StackPanel;
                iconsPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                Binding b = new Binding();
                ContentControl cc = new ContentControl();
                //Firmware Update
                b.Path = new PropertyPath("IsFirmwareUpdated");
                b.Converter = new FirmwareUpgradeIconConverter();
                cc.SetBinding(ContentControl.ContentProperty, b);
                cc.ToolTip = "New firmware version available.";
                iconsPanel.Children.Add(cc);



                (par as Canvas).Children.Add(manager2);
                // Centres the manager on the control's left edge and moves it 4 more units out:
                // with a Width of 16 the left is -8 - 4 = -12.
                Canvas.SetLeft(manager2, -manager2.Width / 2 - 4);
            }

        }
        /// <summary>
        /// Binds Canvas Left and Top two-way to the view model's X and Y through
        /// CanvasPointConverter (parameter 0 for X, 1 for Y), so moving the control writes back to
        /// the model. ZOrder drives Panel.ZIndex one way. Source is the DataContext object at call
        /// time, so a later DataContext change does not retarget these bindings until they are made
        /// again.
        /// </summary>
        private void UserControlCreateBinding()
        {
            Binding b1 = new Binding();
            b1.Source = DataContext;
            b1.Converter = new CanvasPointConverter();
            b1.ConverterParameter = 0;
            b1.Path = new PropertyPath("X");
            b1.Mode = BindingMode.TwoWay;
            SetBinding(Canvas.LeftProperty, b1);

            Binding b2 = new Binding();
            b2.Source = DataContext;
            b2.Converter = new CanvasPointConverter();
            b2.ConverterParameter = 1;
            b2.Path = new PropertyPath("Y");
            b2.Mode = BindingMode.TwoWay;
            SetBinding(Canvas.TopProperty, b2);

            Binding b3 = new Binding();
            b3.Source = DataContext;
            b3.Mode = BindingMode.OneWay;
            b3.Path = new PropertyPath("ZOrder");
            SetBinding(Panel.ZIndexProperty, b3);
        }
        /// <summary>
        /// Builds the context menu and stores it both as this control's ContextMenu and on the view
        /// model's ObjectContextMenu. The view model comes from Tag, and with a null Tag no menu is
        /// built. Each Opened event runs UpdateContexMenu.
        /// </summary>
        public void CreateIxvalinContextMenu ()
        {
            
            SynopticObjectViewModel sovm = (SynopticObjectViewModel)Tag;
            if (sovm == null)
                return;

            ContextMenu menu = new ContextMenu ();
            ContextMenu = menu;
            sovm.ObjectContextMenu = menu;
            menu.Opened += UpdateContexMenu;

            #region CreateMenu
            MenuItem MenuItem = new MenuItem ();
            MenuItem.Header = "Show Obj Details";
            MenuItem.Command = NorroVia.Commands.NorroViaCommands.OpenDetailCommand;
            MenuItem.CommandParameter = this;
            // CommandTarget is bound to the menu's PlacementTarget, so commands route from the
            // control the menu was opened on, not from the menu. This one binding object b is
            // reused for most items that follow.
            Binding b = new Binding ();
            b.Path = new PropertyPath ("PlacementTarget");
            b.RelativeSource = new RelativeSource (RelativeSourceMode.FindAncestor, typeof (ContextMenu), 1);
            MenuItem.SetBinding (MenuItem.CommandTargetProperty, b);
            menu.Items.Add (MenuItem);

            MenuItem = new MenuItem ();
            MenuItem.Header = "Obj Status Retrieve";
            MenuItem.Command = NorroVia.Commands.NorroViaCommands.ShowDifferenciesCommand;
            MenuItem.CommandParameter = this;

            menu.Items.Add (MenuItem);
            MenuItem.SetBinding (MenuItem.CommandTargetProperty, b);

            MenuItem = new MenuItem ();
            MenuItem.Header = "Show Group Details";
            MenuItem.Command = NorroVia.Commands.NorroViaCommands.OpenGroupDetailCommand;
            // Group details get the view model as parameter, while object details and status
            // retrieve get this control.
            MenuItem.CommandParameter = sovm;
            MenuItem.SetBinding (MenuItem.CommandTargetProperty, b);
            menu.Items.Add (MenuItem);

            #region groups
            // The Assign to Group submenu is enabled by ContainerViewModel.IsGroupEnabled,
            // resolved against the menu item's data context.
            Binding bEnabled = new Binding ();
            bEnabled.Path = new PropertyPath ("ContainerViewModel.IsGroupEnabled");

            MenuItem MenuItem1 = new MenuItem ();
            MenuItem1.Header = "Assign to Group";
            MenuItem1.SetBinding (MenuItem.IsEnabledProperty, bEnabled);
            menu.Items.Add (MenuItem1);

            // One entry per group index, 0 through TOT_GROUPS - 1.
            for (int i = 0; i < Models.ApplicationModel.TOT_GROUPS; i++)
            {
                MenuItem = new MenuItem ();

                // Index 0 is shown as "-". The other indices show the group name from
                // GroupNameManager, passed with the index through GroupAndNumberConverter.
                if (i == 0)
                {
                    MenuItem.Header = "-";
                }
                else
                {
                    GroupNameViewModel vm = Utils.GroupNameManager.GetGroupName (i);
                    Binding bh = new Binding ();
                    bh.Source = vm;
                    bh.Path = new PropertyPath ("Name");
                    bh.Converter = new GroupAndNumberConverter ();
                    bh.ConverterParameter = i;
                    MenuItem.SetBinding (MenuItem.HeaderProperty, bh);
                }

                MenuItem.Command = Commands.NorroViaCommands.ChooseGroupCommand;
                // The command parameter pairs this object's view model with the group index
                // chosen.
                MenuItem.CommandParameter = new Utils.SynopticObjectGroup(sovm, i);

                // The check mark follows the view model's Group compared against this index
                // through GroupConverter.
                Binding b2 = new Binding();
                b2.Converter = new GroupConverter(); 
                b2.ConverterParameter = i;
                b2.Source = sovm;
                b2.Path = new PropertyPath ("Group");
                MenuItem.SetBinding (MenuItem.IsCheckedProperty, b2);

                MenuItem.SetBinding (MenuItem.CommandTargetProperty, b);
                MenuItem1.Items.Add (MenuItem);
            }
            #endregion Groups

            #region functions
            // The Functions submenu is enabled by ContainerViewModel.IsFuncEnabled. Its New item
            // offers Master, Curve and Tilt, each sending AlgoNewCommand with that kind.
            bEnabled = new Binding ();
            bEnabled.Path = new PropertyPath ("ContainerViewModel.IsFuncEnabled");
            MenuItem MenuItemf = new MenuItem ();
            MenuItemf.Header = "Functions";
            menu.Items.Add (MenuItemf);

            MenuItemf.SetBinding (MenuItem.IsEnabledProperty, bEnabled);

            MenuItem = new MenuItem ();
            MenuItem.Header = "New";
            MenuItemf.Items.Add (MenuItem);
            {
                MenuItem MenuItemff = new MenuItem ();
                MenuItemff.Header = "Master";
                MenuItemff.Command = NorroVia.Commands.NorroViaCommands.AlgoNewCommand;
                MenuItemff.CommandParameter = Models.AlgorithmDataSource.EAlgoKind.MASTER;
                MenuItemff.SetBinding (MenuItem.CommandTargetProperty, b);
                MenuItem.Items.Add (MenuItemff);

                MenuItemff = new MenuItem ();
                MenuItemff.Header = "Curve";
                MenuItemff.Command = NorroVia.Commands.NorroViaCommands.AlgoNewCommand;
                MenuItemff.CommandParameter = Models.AlgorithmDataSource.EAlgoKind.CURVE;
                MenuItemff.SetBinding (MenuItem.CommandTargetProperty, b);
                MenuItem.Items.Add (MenuItemff);

                MenuItemff = new MenuItem ();
                MenuItemff.Header = "Tilt";
                MenuItemff.Command = NorroVia.Commands.NorroViaCommands.AlgoNewCommand;
                MenuItemff.CommandParameter = Models.AlgorithmDataSource.EAlgoKind.TILT;
                MenuItemff.SetBinding (MenuItem.CommandTargetProperty, b);
                MenuItem.Items.Add (MenuItemff);

                // Add To and Remove From stay empty here; UpdateContexMenu fills them each time
                // the menu opens.
                MenuItem = new MenuItem ();
                MenuItem.Header = "Add To:";
                MenuItemf.Items.Add (MenuItem);

                MenuItem = new MenuItem ();
                MenuItem.Header = "Remove From:";
                MenuItemf.Items.Add (MenuItem);
            }
            #endregion functions

            MenuItem = new MenuItem ();
            MenuItem.Header = "Copy";
            // Copy and Paste use the built-in application commands, routed to the placement target
            // like the custom items.
            MenuItem.Command = ApplicationCommands.Copy;
            MenuItem.SetBinding (MenuItem.CommandTargetProperty, b);
            menu.Items.Add (MenuItem);

            MenuItem = new MenuItem ();
            MenuItem.Header = "Paste";
            MenuItem.Command = ApplicationCommands.Paste;
            MenuItem.SetBinding (MenuItem.CommandTargetProperty, b);
            menu.Items.Add (MenuItem);

            MenuItem = new MenuItem();
            MenuItem.Header = "Switch to registered";
            MenuItem.Command = NorroVia.Commands.NorroViaCommands.SiwtchToRegistered;
            MenuItem.SetBinding(MenuItem.CommandTargetProperty, b);
            menu.Items.Add(MenuItem);

            MenuItem = new MenuItem();
            MenuItem.Header = "Ignore Toggle";
            MenuItem.Command = NorroVia.Commands.NorroViaCommands.IgnoreToggleCommand;
            MenuItem.CommandParameter = this;
            // The last two items each get a fresh binding with the same PlacementTarget path as b.
            b = new Binding();
            b.Path = new PropertyPath("PlacementTarget");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);
            MenuItem.SetBinding(MenuItem.CommandTargetProperty, b);
            menu.Items.Add(MenuItem);

            MenuItem = new MenuItem();
            MenuItem.Header = "Properties";
            MenuItem.Command = NorroVia.Commands.NorroViaCommands.PropertiesShowCommand;
            MenuItem.CommandParameter = this;
            b = new Binding();
            b.Path = new PropertyPath("PlacementTarget");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);
            MenuItem.SetBinding(MenuItem.CommandTargetProperty, b);
            menu.Items.Add(MenuItem);
            #endregion CreateMenu

        }
        
        /// <summary>
        /// Runs on every menu opening and rebuilds the Add To and Remove From entries. The
        /// SynopticViewModel comes from the App's svm field, so both lists follow the global
        /// selection rather than this one object.
        /// </summary>
        private void UpdateContexMenu(object sender, RoutedEventArgs e)
        {
            SynopticViewModel svm = (Application.Current as App).svm;


            MenuItem addMenuItem = null;
            MenuItem removeMenuItem = null;
            ContextMenu menu = (ContextMenu)sender;

            Binding b = new Binding();
            b.Path = new PropertyPath("PlacementTarget");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);

            // With no algorithms defined, the method returns before clearing, so the submenus keep
            // whatever entries they had.
            if (Models.AlgorithmDataSource.AlgoViewModelList.Count == 0)
                return;

            //add menuitem to decorate
            foreach (MenuItem m in menu.Items)
            {
                // Lookup is by header text, so "Functions", "Add To:" and "Remove From:" must
                // match the headers set in CreateIxvalinContextMenu exactly. Every top-level item
                // must be a MenuItem with a header, since each is cast and its header read.
                if (m.Header.ToString() == "Functions")
                {
                    foreach (MenuItem m1 in m.Items)
                    {
                        if (m1.Header.ToString() == "Add To:")
                            addMenuItem = m1;
                        if (m1.Header.ToString() == "Remove From:")
                            removeMenuItem = m1;
                    }
                }
            }
            // Old entries are removed before refilling, so entries never pile up across openings.
            addMenuItem.Items.Clear();
            removeMenuItem.Items.Clear();

            //add algos to the list. Each entry will apply the algo on the object selection.
            if (svm.CheckAlgoFilter(Models.AlgorithmDataSource.EAlgoKind.CURVE))
            {
                // An algorithm is left out when any selected object already has it: with objects A
                // and B selected and algorithm F on B only, F is not offered.
                foreach (AlgorithmViewModel a in Models.AlgorithmDataSource.AlgoViewModelList)
                {
                    //if algo already exist on one of the selected objects, don't print it on the list
                    bool toPrint = true;
                    foreach (SynopticObjectViewModel obj in svm.Selection)
                    {
                        if (obj.AlgoViewModelList.Contains(a) == true)
                        {
                            toPrint = false;
                            break;
                        }
                    }
                    if (toPrint == true)
                    {
                        MenuItem mi = new MenuItem();
                        mi.Header = a.Name;
                        mi.Command = NorroVia.Commands.NorroViaCommands.AlgoAddToCommand;
                        mi.SetBinding(MenuItem.CommandTargetProperty, b);
                        mi.CommandParameter = a;
                        addMenuItem.Items.Add(mi);
                    }
                }
            }
            else if (svm.CheckAlgoFilter(Models.AlgorithmDataSource.EAlgoKind.MASTER))
            {
                foreach (AlgorithmViewModel a in Models.AlgorithmDataSource.AlgoViewModelList)
                {
                    if (a.Kind == Models.AlgorithmDataSource.EAlgoKind.MASTER)
                    {
                        //if algo already exist on one of the selected objects, don't print it on the list
                        bool toPrint = true;
                        foreach (SynopticObjectViewModel obj in svm.Selection)
                        {
                            if (obj.AlgoViewModelList.Contains(a) == true)
                            {
                                toPrint = false;
                                break;
                            }
                        }
                        if (toPrint == true)
                        {
                            MenuItem mi = new MenuItem();
                            mi.Header = a.Name;
                            mi.Command = NorroVia.Commands.NorroViaCommands.AlgoAddToCommand;
                            mi.SetBinding(MenuItem.CommandTargetProperty, b);
                            mi.CommandParameter = a;
                            addMenuItem.Items.Add(mi);
                        }
                    }
                }
            }
            //remove menu items 
            if (svm.Selection.Count == 1)
            {
                SynopticObjectViewModel o = svm.Selection[0];
                foreach (AlgorithmViewModel a in o.AlgoViewModelList)
                {

                    MenuItem mi = new MenuItem();
                    mi.Header = a.Name;
                    mi.Command = NorroVia.Commands.NorroViaCommands.AlgoRemoveFromCommand;
                    mi.SetBinding(MenuItem.CommandTargetProperty, b);
                    mi.CommandParameter = a;
                    removeMenuItem.Items.Add(mi);
                }
            }
        }
        /// <summary>
        /// Re-runs the mouse hook and rebinds position and z-order to the current DataContext,
        /// without rebuilding the icons or the context menu.
        /// </summary>
        public void RestoreControlBinding ()
        {
            AddMouseHandler(this);
            UserControlCreateBinding();
        }
    }
}
