/*
 * Bridges the support screens to a native Android helper class. Static calls go out through
 * AndroidHelper, and answers come back as string messages to public methods on a component that
 * lives on a GameObject named by ObjectName. Init must run first, because it creates that object
 * and hands its name to the native side. ShowImage decodes an attachment into the device data
 * folder before asking the native side to show the file. RequestPermissions parks a callback that
 * OnKayakoConfirmPermission later fires with the parsed result.
 */
using System;
using System.IO;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Locator;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel;
using Json;
using KayakoRestApi.Core.Tickets;
using UnityEngine;

namespace Assets.Core.Dependencies.Kayako
{
	public class SupportNativeManager : MonoBehaviour
	{
		#region Private constants

		private const string ObjectName = "KayakoSupportManagerReceiver";

		#endregion
		#region Private fields

		private static readonly ILog Log                           = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly AndroidCallsHelper AndroidHelper   = new AndroidCallsHelper("com.braredex.KayakoHelper");
		#endregion

		/// <summary>
		/// Holds only the latest callback, so a second RequestPermissions replaces the first. It
		/// stays set after firing, so later confirmations call it again.
		/// </summary>
		private static Action<bool> _onConfirmEvent;
		private static bool _isInited = false;

		#region Public static API

		public static void Init()
		{
			// Repeated calls return here, so the receiver object and component are created, and
			// the native side is given the name, only once.
			if(_isInited)
				return;
			
			var receiver = PluginsHelper.CreateOrGetGameObject(ObjectName, true);
			PluginsHelper.AddComponentOrUseExists<SupportNativeManager>(receiver);
			SetReceiver();
			
			_isInited = true;
		}

		public static void ChooseImage()
		{
			AndroidHelper.CallStaticMethod("AttachImage");
		}

		public static void ShowImage(TicketAttachment attachment)
		{
			try
			{
				var data = Convert.FromBase64String(attachment.Contents);
				var folder = DeviceManager.GetDeviceDataFolder();
				// Path.Combine returns FileName unchanged when it is rooted, and ".." parts
				// survive it, so the check below is what keeps the write inside folder.
				var path = Path.Combine(folder, attachment.FileName);

				if (!IsInsideFolder(folder, path))
				{
					Log.Error("Error at loading image from kayako. Attachment file name points outside of data folder");
					return;
				}
				
				File.WriteAllBytes(path, data);
				AndroidHelper.CallStaticMethod("ShowImage", path);
			}
			catch (Exception ex)
			{
				Log.Error("Error at loading image from kayako", ex);
			}
		}

		public static bool HasPermissions()
		{
			return AndroidHelper.CallStaticMethod<bool>("HasKayakoPermissons");
		}
		
		public static void RequestPermissions(Action<bool> onConfirm)
		{
			_onConfirmEvent = onConfirm;
			AndroidHelper.CallStaticMethod("RequestKayakoPermissions");
		}

		#endregion
		#region Private static API

		private static void SetReceiver()
		{
			AndroidHelper.CallStaticMethod("KayakoInit", ObjectName);
		}

		/// <summary>
		/// Compares fully resolved paths, with exactly one trailing separator on the root. With
		/// folder "/data/app", "/data/app/a.png" passes while "/data/appx/a.png" and
		/// "/data/app/../b.png" fail. An empty folder means the current directory, and the ordinal
		/// comparison is case-sensitive.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(root, StringComparison.Ordinal);
		}
		#endregion

		#region Native Events

		public void AttachImage(string filepath)
		{
			AppViewModel.KayakoSupport.SetAttachment(filepath);
		}

		public void OnKayakoAnswerReceived(string json)
		{
			if(string.IsNullOrEmpty(json))
				return;
			
			Log.InfoFormat("Received kayako answer [data={0}]", json);
			var action = JsonMain.FromJsonStr<KayakoAnswer>(json, false);
			if (action != null)
			{
				// The int from JSON is cast without a range check, so values the switch does not
				// list reach default and are only logged.
				switch ((KayakoRequest) action.Type)
				{
					case KayakoRequest.KayakoUpdate:
						AppViewModel.KayakoSupport.MarkAsUnread(action.TicketId);
						break;
					case KayakoRequest.KayakoRateUpdate:
						AppViewModel.KayakoSupport.UpdateRateStatus(action.TicketId, true);
						break;
					default:
						Log.Error("Unknown kayako push type");
						break;
				}
			}
		}

		public void OnKayakoConfirmPermission(string json)
		{
			Log.InfoFormat("OnKayakoConfirmPermission received[data={0}]", json ?? "<NULL>");
			
			if (json == null)
			{
				Log.Error("OnKayakoConfirmPermission error. Json data is null");
				return;
			}
			
			// With no pending request the JSON is not parsed at all.
			if(_onConfirmEvent == null)
				return;

			var data = JsonMain.FromJsonStr<KayakoConfirmPermissionsData>(json, false);
			
			if (data == null)
			{
				Log.Error("OnKayakoConfirmPermission error. Can't parse data");
				return;
			}
			
			_onConfirmEvent.Invoke(data.Granted);
		}
		
		#endregion

		public class KayakoAnswer
		{
			[JsonAttribute("ticket")]
			public int TicketId;
			[JsonAttribute("type")]
			public int Type;
		}

		public class KayakoConfirmPermissionsData
		{
			[JsonAttribute("granted")]
			public bool Granted;
		}
	}


}
