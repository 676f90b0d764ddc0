/*
 * Holds one app's configuration in public fields and its state during use in private fields, each
 * reached through a matching property. ChosenLanguage, LastMAU, FirstSuccesfulLocalizeCall and
 * DraftModeActive carry the runtime state, and DraftModeActive also depends on the configured
 * DraftModeEnabled flag.
 */
using System;
using UnityEngine;

namespace BranoVex
{
    [Serializable]
    class ALAppInfo
    {
		public string apiSecret;
        public string _id;
        public string baseLanguage;
		/// <summary>
		/// Starts at -1, so AppVersion reads -1 until a version is assigned.
		/// </summary>
		public int __v = -1;
		public bool collectMissingEnabled;
		public bool draftModeEnabled;

        private string chosenLanguage;
		/// <summary>
		/// Starts at -1, so LastMAU reads -1 until a value is stored.
		/// </summary>
		private long lastMAU = -1;
		/// <summary>
		/// Starts true and changes only through its setter.
		/// </summary>
		private bool firstSuccesfulLocalizeCall = true;
		private bool draftModeActive;

		#region interface

		public string ApiSecret
		{
			get { return apiSecret; }
            set { apiSecret = value; }
		}
	
		public string AppId
		{
			get { return _id; }
			set { _id = value; }
		}
		
		public string BaseLanguage
		{
			get { return baseLanguage; }
			set { baseLanguage = value; }
		}

		public int AppVersion
		{
			get { return __v; }
			set { __v = value; }
		}
		
		public bool CollectMissingEnabled
		{
			get { return collectMissingEnabled; }
			set { collectMissingEnabled = value; }
		}
		
		public bool DraftModeEnabled
		{
			get { return draftModeEnabled; }
			set { draftModeEnabled = value; }
		}

		public string ChosenLanguage
		{
			get { return chosenLanguage; }
			set { chosenLanguage = value; }
		}

        public long LastMAU
        {
            get { return lastMAU; }
            set { lastMAU = value; }
        }

		public bool FirstSuccesfulLocalizeCall
		{
			get { return firstSuccesfulLocalizeCall; }
			set { firstSuccesfulLocalizeCall = value; }
		}

		public bool DraftModeActive
		{
			// True only when both the stored flag and DraftModeEnabled are true: setting true
			// while draft mode is disabled still reads false, and the stored flag takes effect if
			// DraftModeEnabled is later turned on.
			get { return draftModeActive && DraftModeEnabled; }
			set { draftModeActive = value; }
		}
        #endregion

		public override string ToString()
		{
			// Reads the raw fields rather than the properties, so draftModeActive is printed
			// without the DraftModeEnabled check.
			var desc = "AppInfo" + Environment.NewLine +
				"apiSecret : " + apiSecret + Environment.NewLine +
				"_id : " + _id + Environment.NewLine +
				"baseLanguage : " + baseLanguage + Environment.NewLine +
				"appVersion : " + __v + Environment.NewLine +
				"collectMissingEnabled : " + collectMissingEnabled + Environment.NewLine +
				"draftModeEnabled : " + draftModeEnabled + Environment.NewLine +
				"chosenLanguage : " + chosenLanguage + Environment.NewLine +
				"lastMAU : " + lastMAU + Environment.NewLine +
				"firstSuccesfulLocalizeCall : " + firstSuccesfulLocalizeCall + Environment.NewLine +
				"draftModeActive : " + draftModeActive;

			return desc;
		}
    }
}
