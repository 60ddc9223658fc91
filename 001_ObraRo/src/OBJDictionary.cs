/*
 * Holds shared static lookup tables tying each FunPanel tab to its page type, browser type, hosted
 * application, Chromium browser and container panel, plus named sub-forms and sub-process window
 * handles. Forward and reverse maps such as TabToIE/IEToTab and TabToBrowser/BrowserToTab are
 * separate dictionaries, so callers must add and remove both sides together to keep them
 * consistent. The properties recreate a table whose field was set to null, while the Get methods
 * read the fields directly and return 0 or null for a missing key instead of throwing.
 * CloseAllSubForm notifies every registered sub-process and resets the multiUser table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using FunClass;

namespace ObraRo
{
	public class OBJDictionary
	{
		/// <summary>
		/// Window handles of sub-processes keyed by name; CloseAllSubForm messages each one.
		/// </summary>
		public static Dictionary<string, nint> _GET_SUBPROGRESS = new Dictionary<string, nint>();

		public static Dictionary<string, GeckoPanel> _GET_SUBFORM = new Dictionary<string, GeckoPanel>();

		public static Dictionary<string, Form> _SUBFORM = new Dictionary<string, Form>();

		/// <summary>
		/// Maps each tab to its position; PagelistOrderBy rewrites these values.
		/// </summary>
		public static Dictionary<FunPanel, int> _PageList = new Dictionary<FunPanel, int>();

		public static Dictionary<string, FunPanel> _GameSign = new Dictionary<string, FunPanel>();

		public static Dictionary<FunPanel, int> _PageType = new Dictionary<FunPanel, int>();

		public static Dictionary<FunPanel, int> _BrowserType = new Dictionary<FunPanel, int>();

		public static Dictionary<ApplicationHost, FunPanel> _IEToPanel = new Dictionary<ApplicationHost, FunPanel>();

		public static Dictionary<FunPanel, ApplicationHost> _PanelToIE = new Dictionary<FunPanel, ApplicationHost>();

		public static Dictionary<ChromiumWebBrowser, FunPanel> _WebToPanel = new Dictionary<ChromiumWebBrowser, FunPanel>();

		public static Dictionary<FunPanel, ChromiumWebBrowser> _PanelToWeb = new Dictionary<FunPanel, ChromiumWebBrowser>();

		public static Dictionary<FunPanel, Panel> _FunToPanel = new Dictionary<FunPanel, Panel>();

		public static Dictionary<string, nint> GET_SUBPROGRESS => _GET_SUBPROGRESS ?? (_GET_SUBPROGRESS = new Dictionary<string, nint>());

		/// <summary>
		/// Sends each stored handle the string "1" with code 8 along with the main form's handle,
		/// then, whether or not any handle existed, sets every multiUser row to isauto 0 and ps
		/// "可用". The handle table itself is not cleared.
		/// </summary>
		public static void CloseAllSubForm()
		{
			xSendMessage message = new xSendMessage();
			if (GET_SUBPROGRESS.Count > 0)
			{
				foreach (nint handle in GET_SUBPROGRESS.Values)
				{
					message.send(handle, "1", 8, BoxForm.MainForm.Handle);
				}
			}
			BSQLHandle sqlHandle = new BSQLHandle();
			string sql = "UPDATE multiUser SET isauto =0 ,  ps =\"可用\";";
			sqlHandle.SQLiteInsertUpdateDelete(sql);
			sqlHandle = null;
		}

		public static Dictionary<string, GeckoPanel> GET_SUBFORM => _GET_SUBFORM ?? (_GET_SUBFORM = new Dictionary<string, GeckoPanel>());

		public static Dictionary<string, Form> SUBFORM => _SUBFORM ?? (_SUBFORM = new Dictionary<string, Form>());

		public static Dictionary<FunPanel, int> AppPageList => _PageList ?? (_PageList = new Dictionary<FunPanel, int>());

		/// <summary>
		/// Renumbers positions 0, 1, 2… in the order the dictionary enumerates its keys, discarding
		/// old values; the indices are added ascending, so the orderby keeps that order. Example:
		/// {A: 5, B: 2} becomes {A: 0, B: 1}.
		/// </summary>
		public static void PagelistOrderBy()
		{
			Dictionary<int, FunPanel> byIndex = new Dictionary<int, FunPanel>();
			int index = 0;
			foreach (FunPanel key in _PageList.Keys)
			{
				byIndex.Add(index, key);
				index++;
			}
			byIndex = (from o in byIndex
			orderby o.Key
			select o).ToDictionary(o => o.Key, p => p.Value);
			_PageList.Clear();
			foreach (int position in byIndex.Keys)
			{
				_PageList.Add(byIndex[position], position);
			}
		}

		public static Dictionary<string, FunPanel> GameSignList => _GameSign ?? (_GameSign = new Dictionary<string, FunPanel>());

		/// <summary>
		/// A panel with no entry counts as type 0.
		/// </summary>
		public static int GetPageType(FunPanel panel)
		{
			if (_PageType.ContainsKey(panel))
			{
				return _PageType[panel];
			}
			return 0;
		}

		public static Dictionary<FunPanel, int> SetPageType => _PageType ?? (_PageType = new Dictionary<FunPanel, int>());

		public static int GetBrowserType(FunPanel panel)
		{
			if (_BrowserType.ContainsKey(panel))
			{
				return _BrowserType[panel];
			}
			return 0;
		}

		public static Dictionary<FunPanel, int> BrowserType => _BrowserType ?? (_BrowserType = new Dictionary<FunPanel, int>());

		/// <summary>
		/// Reverse of TabToIE; null when the host has no entry in IEToTab, even if TabToIE still
		/// holds it.
		/// </summary>
		public static FunPanel GetAppHostFunPanel(ApplicationHost apphost)
		{
			if (_IEToPanel.ContainsKey(apphost))
			{
				return _IEToPanel[apphost];
			}
			return null;
		}

		public static ApplicationHost GetAppHost(FunPanel panel)
		{
			if (_PanelToIE.ContainsKey(panel))
			{
				return _PanelToIE[panel];
			}
			return null;
		}

		public static Dictionary<ApplicationHost, FunPanel> IEToTab => _IEToPanel ?? (_IEToPanel = new Dictionary<ApplicationHost, FunPanel>());

		public static Dictionary<FunPanel, ApplicationHost> TabToIE => _PanelToIE ?? (_PanelToIE = new Dictionary<FunPanel, ApplicationHost>());

		public static FunPanel GetWebBrowserFunPanel(ChromiumWebBrowser browser)
		{
			if (_WebToPanel.ContainsKey(browser))
			{
				return _WebToPanel[browser];
			}
			return null;
		}

		public static ChromiumWebBrowser GetWebBrowser(FunPanel panel)
		{
			if (_PanelToWeb.ContainsKey(panel))
			{
				return _PanelToWeb[panel];
			}
			return null;
		}

		public static Dictionary<ChromiumWebBrowser, FunPanel> BrowserToTab => _WebToPanel ?? (_WebToPanel = new Dictionary<ChromiumWebBrowser, FunPanel>());

		public static Dictionary<FunPanel, ChromiumWebBrowser> TabToBrowser => _PanelToWeb ?? (_PanelToWeb = new Dictionary<FunPanel, ChromiumWebBrowser>());

		/// <summary>
		/// Returns the container panel registered for a tab, or null if none.
		/// </summary>
		public static Panel GetTabToBPanel(FunPanel panel)
		{
			if (_FunToPanel.ContainsKey(panel))
			{
				return _FunToPanel[panel];
			}
			return null;
		}

		public static Dictionary<FunPanel, Panel> TabToBPanel => _FunToPanel ?? (_FunToPanel = new Dictionary<FunPanel, Panel>());
	}
}
