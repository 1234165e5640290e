/*
 * Routes requests to show a scene object or object type to the right form. OpenBuilding and
 * OpenObjectInfo only schedule their Sync counterparts for the next frame. The Sync methods read
 * what they need from the user and pick a form: building types in CustomFormsTypeIds get their own
 * form, some only above level 0, and every other case falls back to the building info form through
 * OpenInfo. Init must run to install ValidateFormOpening as FormManager's opening validator, which
 * can veto some forms based on the user state.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.HospitalForm;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Forms.TreasureBox;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Forms.Virality;

namespace Assets.Mobile.ViewModel.Base
{
	public static class FormManagerExtensions
	{
		/// <summary>
		/// Type ids that OpenBuildingSync handles in its switch; any id not in this set goes
		/// straight to the building info form. A case added to the switch without its id here is
		/// never reached, because the HasCustomForm check returns first.
		/// </summary>
		private static readonly HashSet<int>
			CustomFormsTypeIds = new HashSet<int>
			{
				SceneObjectTypeId.ViralityGenerator,
				SceneObjectTypeId.DarkHybridator,
				SceneObjectTypeId.HospitalA,
				SceneObjectTypeId.ResearchCenter,
				SceneObjectTypeId.CommandCenter,
				SceneObjectTypeId.HospitalV,
				SceneObjectTypeId.Embassy,
				SceneObjectTypeId.RadarStation,
				SceneObjectTypeId.Obelisk,
				SceneObjectTypeId.Bioreactor,
				SceneObjectTypeId.GemActivator,
				SceneObjectTypeId.Dragon
			};

		/// <summary>
		/// Installs ValidateFormOpening so FormManager consults it before opening a form; calling
		/// it again only reassigns the same delegate.
		/// </summary>
		public static void Init()
		{
			FormManager.OpeningValidator = ValidateFormOpening;
		}

		/// <summary>
		/// The forms argument is not used; the answer depends only on the static id set, so it is
		/// the same for every FormManager.
		/// </summary>
		public static bool HasCustomForm(this FormManager forms, int typeId)
		{
			return CustomFormsTypeIds.Contains(typeId);
		}

		#region Open building, object info

		/// <summary>
		/// Defers OpenBuildingSync to the next frame through AppViewModel.CallOnNextFrame; the
		/// scene object reference is resolved only when the deferred call runs, not now.
		/// </summary>
		public static void OpenBuilding(this FormManager forms, UserRef<SceneObject> sceneObjectRef, int? slotId = null)
		{
			AppViewModel.CallOnNextFrame<FormManager, UserRef<SceneObject>, int?>(OpenBuildingSync, forms, sceneObjectRef, slotId);
		}

		public static void OpenObjectInfo(this FormManager forms, SceneObjectType type)
		{
			// Same deferral as OpenBuilding, with OpenObjectInfoSync run on the next frame.
			AppViewModel.CallOnNextFrame(OpenObjectInfoSync, forms, type);
		}

		// You should operate with contexts in main thread and that functions should be called only from it.
		public static void OpenBuildingSync(this FormManager forms, UserRef<SceneObject> sceneObjectRef, int? slotId)
		{
			// The needed fields are copied into locals so the user read guard is disposed before
			// any form is opened.
			int typeId;
			int level;
			bool hasAlliance;
			using (var user = AppModel.ReadUser())
			{
				var sObj = sceneObjectRef.Get(user);
				typeId = sObj.TypeId;
				level = sObj.Level;
				hasAlliance = user.Alliance.HasAlliance;
			}
			if (!forms.HasCustomForm(typeId))
			{
				OpenInfo(forms, sceneObjectRef, slotId);
				return;
			}
			switch (typeId)
			{
				case SceneObjectTypeId.ViralityGenerator:
					forms.OpenSync(FormType.ViralityForm, new ViralityContext.State());
					break;
				case SceneObjectTypeId.DarkHybridator:
					forms.OpenSync(FormType.BunkerForm, new BunkerContext.State
					{
						TabToOpen = BunkerContext.Tab.TroopsInfo
					});
					break;
				case SceneObjectTypeId.ResearchCenter:
					forms.OpenSync(FormType.ScientificCenterForm, new ScientificCenterContext.State
					{
						ScrollTop = true,
						TabToOpen = ScientificCenterContext.Tab.TechTree1
					});
					break;
				case SceneObjectTypeId.CommandCenter:
					forms.OpenSync(FormType.CommandCenter, new CommandCenterContext.State());
					break;
				case SceneObjectTypeId.HospitalA:
				case SceneObjectTypeId.HospitalV:
					forms.OpenSync(FormType.HospitalForm, new HospitalFormContext.State
					{
						Building = sceneObjectRef
					});
					break;
				case SceneObjectTypeId.Embassy:
					// With an alliance the alliance info tab opens first, otherwise the building info.
					AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
					{
						TabToOpen = hasAlliance ? EmbassyContext.Tab.AllianceInfo : EmbassyContext.Tab.BuildingInfo
					});
					break;
				case SceneObjectTypeId.RadarStation:
					// At level 0 or below the station falls back to the building info form;
					// Obelisk, Bioreactor, GemActivator and Dragon below gate their own forms on
					// level the same way.
					if (level > 0)
					{
						forms.OpenSync(FormType.RadarForm, new RadarContext.State());
						break;
					}
					OpenInfo(forms, sceneObjectRef, slotId);
					break;
				case SceneObjectTypeId.Obelisk:
					if (level > 0)
					{
						// ObeliskForm opens with a null state, as do BioreactorForm and
						// DragonInfoForm below.
						forms.OpenSync(FormType.ObeliskForm, null);
						break;
					}
					OpenInfo(forms, sceneObjectRef, slotId);
					break;
				case SceneObjectTypeId.Bioreactor:
					if (level > 0)
					{
						forms.OpenSync(FormType.BioreactorForm, null);
						break;
					}
					OpenInfo(forms, sceneObjectRef, slotId);
					break;
				case SceneObjectTypeId.GemActivator:
					if (level > 0)
					{
						forms.OpenSync(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Activation });
						break;
					}
					OpenInfo(forms, sceneObjectRef, slotId);
					break;
				case SceneObjectTypeId.Dragon:
					if (level > 0)
					{
						forms.OpenSync(FormType.DragonInfoForm, null);
						break;
					}
					OpenInfo(forms, sceneObjectRef, slotId);
					break;
			}
		}

		/// <summary>
		/// Shared fallback for the concrete object, passing slotId through so the info form
		/// receives the slot the request was made for.
		/// </summary>
		private static void OpenInfo(FormManager forms, UserRef<SceneObject> soRef, int? slotId)
		{
			forms.OpenSync(FormType.BuildingInfoForm, new BuildingInfoContext.State(soRef, slotId));
		}

		// You should operate with contexts in main thread and that functions should be called only from it.
		public static void OpenObjectInfoSync(this FormManager forms, SceneObjectType type)
		{
			// The checks run in the order building, technology, troop, so a type flagged as more
			// than one opens the first matching form; a type with none of these flags opens
			// nothing.
			if (type.IsBuilding)
			{
				forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(type, null));
			}
			else if (type.IsTechnology)
			{
				forms.Open(FormType.TechInfoForm, new TechInfoContext.State(type, true));
			}
			else if (type.IsTroop)
			{
				// Troop type ids 53 through 58 inclusive are shown with the Hybridator owner, all
				// others with InventoryStorage; for example id 55 gives Hybridator and id 59 gives
				// InventoryStorage.
				var managerType = type.Id >= 53 && type.Id <= 58
					? TroopsOwnerType.Hybridator
					: TroopsOwnerType.InventoryStorage;
					forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(type, UnitInfoContext.UnitSource.NonBuyingSource, managerType: managerType));
			}
		}

		// This function is called by FormManager before form opening to validate it.
		static bool ValidateFormOpening(FormType type, object state)
		{
			// Only four form types are checked. The user-based checks read the user through
			// ReadUserOrUseCurrent and dispose the guard once the check returns, and any other
			// form type is allowed to open.
			switch (type)
			{
				case FormType.RadarForm:
					using (var user = AppModel.ReadUserOrUseCurrent())
						return FormsHelper.RadarValidateOpend(user);
				case FormType.BankForm:
					using (var user = AppModel.ReadUserOrUseCurrent())
						return FormsHelper.IsBankCanBeShown(user);
				case FormType.TreasureBoxForm:
					using (var user = AppModel.ReadUserOrUseCurrent())
						return TreasureBoxContext.IsTreasureExists(user);
				case FormType.BattleResultForm:
					// The state is cast with as, so a state of any other type reaches
					// ValidateOpend as null.
					return BattleResultContext.ValidateOpend(state as BattleResultContext.State);
				default:
					return true;
			}
		}

		#endregion
	}
}
