/*
 * Sounder application plugged into the ApplicationBase framework: it hands out sounder panes and
 * stores their palettes and settings. DeliverPaneChild pairs each new SounderPaneForm with a
 * SounderController that holds this application. Palettes come from a ColorsDataXML created in the
 * constructor. Settings are name/value rows in the cached SettingsSounder data set, read and
 * written under a private lock. SounderService and SounderDevice are plain settable slots that
 * start null and are filled in from outside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.Specialized;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.DataCaching;
using Torrimex.Navsuite.Data.LocalData;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.PageController;
using Torrimex.Navsuite.Common.PageController.Events;
using Torrimex.Navsuite.Logging;
using Torrimex.Navsuite.SharedLocalModules;
using Torrimex.Navsuite.SounderSubscription;
using Torrimex.Navsuite.Services;

namespace Torrimex.Navsuite.Applications.Sounder
{
	public sealed class SounderApplication : ApplicationBase
	{		
		#region Private member variables

		/// <summary>
		/// Created in the constructor; if that throws, the error is only logged and the field stays
		/// null.
		/// </summary>
		private ColorsDataXML _ColorsDataXML = null;	

        private ISounderService _SounderService;
        private ISounderDevice _SounderDevice;

        #endregion
        // Make these read-write so that the UDP version of the Sounder Application can 
        // as well.

        public ISounderService SounderService
        {
            get { return this._SounderService; }
            set { this._SounderService = value; }
        }

        public ISounderDevice SounderDevice
        {
            get { return this._SounderDevice; }
            set { this._SounderDevice = value; }
        }

        /// <summary>
        /// Guards Get/SetStringProperty, so the check for an existing setting and the add or update
        /// that follows it run as one step.
        /// </summary>
        private object _lockSettings = new object();
            
        public SounderApplication()
		{
            try
            {
                _ColorsDataXML = new ColorsDataXML();
            }
            catch (Exception _ex)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Sounder application constructor: "+_ex.Message);
            }
		}

        // Determines whether the app is available for loading or not
        public override AppUnavailableReason GetAppUnavailableReason(ChangePaneContentsEventArgs paneArgs)
        {
            // Always None, so this application never reports itself unavailable.
            return AppUnavailableReason.None;
        }

        protected override PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs)
        {
            SounderPaneForm _new_pane = new SounderPaneForm();
            // Each call builds a new pane and controller, and the controller gets both the pane
            // and this application.
            _new_pane.Controller = new SounderController(_new_pane,this);

            return _new_pane;
        }    

        public override void Initialise()
        {
		}
        
		public SounderPalette FetchColorPalette( int prColorPalette )
		{
            return (this._ColorsDataXML.FetchColors(prColorPalette));
		}

        /// <summary>
        /// Adds a row with both name and value when no setting of that name exists. Otherwise it
        /// updates only setValue of the row keyed by the name.
        /// </summary>
        public void SetStringProperty(String prPropertyName, String prPropertyValue)
        {
            lock (_lockSettings)
            {
                SettingsSounder _settings = DataCache.Instance.GetDataSet(typeof(SettingsSounder)) as SettingsSounder;
                bool _exists = _settings.settings.FindBysetName(prPropertyName) != null;

                IDictionary _settingsProperty = new ListDictionary();
                if (!_exists)
                {
                    _settingsProperty.Add("setName", prPropertyName);
                    _settingsProperty.Add("setValue", prPropertyValue);
                    DataCacheHelper.AddRow(typeof(SettingsSounder), "settings", _settingsProperty);
                }
                else
                {
                    _settingsProperty.Add("setValue", prPropertyValue);
                    DataCacheHelper.UpdateRow(typeof(SettingsSounder), "settings", new Object[] { prPropertyName }, _settingsProperty);
                }
            }

        }

        /// <summary>
        /// Returns an empty string for an unknown name, the same as for a setting stored with an
        /// empty value.
        /// </summary>
        public String GetStringProperty(String prPropertyName)
        {
            String _return = "";
            lock (_lockSettings)
            {
                SettingsSounder _settings = DataCache.Instance.GetDataSet(typeof(SettingsSounder)) as SettingsSounder;
                SettingsSounder.settingsRow _row = _settings.settings.FindBysetName(prPropertyName);
                if (_row != null)                
                    _return = _row.setValue;				
            }
            return _return;
        }
	}
}
