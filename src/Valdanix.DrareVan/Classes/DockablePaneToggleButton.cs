/*
 * Keeps a ribbon push button's text and icons in step with whether a dockable pane is shown, and
 * shows or hides that pane on request. A ToggleStatus value holds the state: Hidden puts the
 * secondary text and icon on the button, any other value the primary pair, and SwitchButtonContent
 * copies the chosen pair onto the button. The UIApplication needed to reach the pane is not passed
 * in. It is taken from the sender of each Idling event once RegisterEvents has subscribed, so
 * ToggleDockVisibility and ToggleStatusDependentOnDockVisibility do nothing until an Idling event
 * has run.
 */
using System.Drawing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Valdanix.DrareVan.Style;
using Valdanix.DrareVan.UI;
using Prism.Events;


namespace Valdanix.DrareVan.Classes
{
    public class DockablePaneToggleButton
    {
        #region Variables
        /// <summary>
        /// Null until the first Idling event whose sender is a UIApplication; each method that
        /// reaches the pane checks it first.
        /// </summary>
        private UIApplication _uiaApp;
        /// <summary>
        /// Must match the id the pane was registered with, so that the lookups by id reach that
        /// pane.
        /// </summary>
        public DockablePaneId _dockablePaneId;
        private RibbonButton _button;

        /// <summary>
        /// Text and icon shown while the state is not Hidden.
        /// </summary>
        private string _buttonText;
        private Bitmap _icon;

        /// <summary>
        /// Text and icon shown while the state is Hidden.
        /// </summary>
        private string _secondaryButtonText;
        private Bitmap _secondaryIcon;

        /// <summary>
        /// Assigned after construction by the startup code and null until then; the toggle command
        /// publishes events through it.
        /// </summary>
        public EventAggregator EventAggregator { get; internal set; }

        /// <summary>
        /// The constructor overwrites this default with its toggleState argument.
        /// </summary>
        private ToggleStatus _toggleState = ToggleStatus.Show;
        #endregion


        #region constructer
        //Constructor
        public DockablePaneToggleButton(DockablePaneId dockablePaneId, 
            RibbonButton button, 
            Bitmap icon, 
            string buttonText, 
            Bitmap secondaryIcon, 
            string secondaryButtonText,
            ToggleStatus toggleState)
        {
            _dockablePaneId = dockablePaneId;
            _button = button;
            _icon = icon;
            _buttonText = buttonText;
         
            _secondaryIcon = secondaryIcon;
            _secondaryButtonText = secondaryButtonText;
             _toggleState = toggleState;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Without this subscription _uiaApp is never set and the pane methods stay no-ops;
        /// subscribing twice runs the handler twice per idle pass.
        /// </summary>
        public void RegisterEvents(UIControlledApplication uiApp)
        {
            uiApp.Idling += application_Idling;
        }

        /// <summary>
        /// Removes the handler only when given the same application object that RegisterEvents
        /// used.
        /// </summary>
        public void UnRegisterEvents(UIControlledApplication uiApp)
        {
            uiApp.Idling -= application_Idling;
        }


        #region Get Set toggle status
        /// <summary>
        /// Setting through the property also refreshes the button, unlike writing _toggleState
        /// directly.
        /// </summary>
        public ToggleStatus ToggleState
        {
            get { return _toggleState; }
            set { _toggleState = value; SwitchButtonContent(); }
        }
        #endregion

        /// <summary>
        /// Flips the state and the button content only; the pane itself is shown or hidden by
        /// ToggleDockVisibility.
        /// </summary>
        public void Toggle()
        {
            if (_toggleState == ToggleStatus.Show)
            {
                _toggleState = ToggleStatus.Hidden;
                
                SwitchButtonContent();
            }
            else
            {
                _toggleState = ToggleStatus.Show;
                SwitchButtonContent();
                
            }
        }

        /// <summary>
        /// Example: Hidden puts the secondary text on the button and converts the secondary bitmap
        /// for both the large and the small image; Show gets the primary pair the same way.
        /// </summary>
        public void SwitchButtonContent()
        {
            if (_toggleState == ToggleStatus.Hidden)
            {
                _button.ItemText = _secondaryButtonText;
                _button.LargeImage = _secondaryIcon.ConvertImageSource();
                _button.Image = _secondaryIcon.ConvertImageSource();
            }
            else
            {
                _button.ItemText = _buttonText;
                _button.LargeImage = _icon.ConvertImageSource();
                _button.Image = _icon.ConvertImageSource();
            }
        }

        /// <summary>
        /// Sets the state from the pane's real visibility: shown gives Show, while not shown or a
        /// missing pane gives Hidden. Any exception is swallowed and the state stays as it was.
        /// </summary>
        public void ToggleStatusDependentOnDockVisibility()
        {
            try
            {
                if (_uiaApp != null)
                {
                    bool isUsedNow = _uiaApp.GetDockablePane(_dockablePaneId)?.IsShown() ?? false;

                    if (isUsedNow)
                    {
                        _toggleState = ToggleStatus.Show;
                    }
                    else
                    {
                        _toggleState = ToggleStatus.Hidden;
                    }
                    SwitchButtonContent();
                }
            }
            catch
            {
                // ignored
            }
        }
       
        /// <summary>
        /// Decides from the pane's own visibility, not from _toggleState: a shown pane is hidden,
        /// and any other pane is shown.
        /// </summary>
        public void ToggleDockVisibility()
        {
            try
            {
                if (_uiaApp != null)
                {
                    var dp = _uiaApp.GetDockablePane(_dockablePaneId);
                    // Comparing with true also covers a null dp, which falls to the else branch,
                    // where dp?.Show() does nothing.
                    if (dp?.IsShown() == true)
                        dp.Hide();
                    else
                        dp?.Show();
                }
            }
            catch
            {
                // ignored
            }
        }

        // Every time Revit loops we will check to see if the active window is open and
        // if one is found then there will be an associated _uiaApp attached to it.
        private void application_Idling(object sender, IdlingEventArgs args)
        {
            try
            {
                // Any sender that is not a UIApplication leaves _uiaApp unchanged.
                UIApplication thissender = sender as UIApplication;
                if (thissender != null)
                {
                    this._uiaApp = thissender;
                    if (_uiaApp.ActiveUIDocument != null)
                    {
                        // The registration check comes before GetDockablePane, so an id that was
                        // never registered is not looked up.
                        if (DockablePane.PaneIsRegistered(_dockablePaneId))
                        {
                            var p = _uiaApp.GetDockablePane(_dockablePaneId);
                            if (p != null)
                            {
                                bool isUsedNow = p.IsShown();
                                // Resyncs only on a mismatch. For example, a pane that is shown
                                // while the state is Hidden moves the state to Show, and a closed
                                // pane while the state is Show moves it to Hidden. When they
                                // agree, the button is left alone on that idle pass.
                                if (
                                    (isUsedNow && ToggleState == ToggleStatus.Hidden)//used and hidden
                                    ||
                                    (!isUsedNow && ToggleState == ToggleStatus.Show)//not used and shown
                                    )
                                {
                                    ToggleStatusDependentOnDockVisibility();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }
}
