/*
 * Keeps one tech-tree cell's Unity UI in step with a MilitaryTechTreeElementContext. SetContext
 * detaches the handlers of the previous context, stores the new one, draws everything once through
 * SetData and then subscribes. After that, each property change redraws only its own group:
 * progress time, dynamic state (level, frame, icon colour, progress glow, lock and status),
 * connector lines, or static data. Widgets are shown and hidden by alpha, either a Graphic's
 * colour alpha or a CanvasGroup's alpha, and are never deactivated. When a needed widget is
 * missing, its group is skipped, most of them with a logged error.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Extensions.UI;
using Assets.Mobile.ViewModel.Military.Forms.ScientificCenter;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.Military.Binding
{
  public class MilitaryTechTreeItemDataContext : MonoBehaviour
  {
    /// <summary>
    ///   Общие элементы.
    /// </summary>
    public CanvasGroup Data;

    /// <summary>
    /// Name is written only while IsDataExists is true, so an empty slot keeps whatever text it
    /// last had.
    /// </summary>
    public Text Name;
    /// <summary>
    /// StatusText is visible only when the element is available and not in progress, and Lock only
    /// when it is locked.
    /// </summary>
    public Text StatusText;
    public Text ProgressTime;
    public Image Lock;
    public CanvasGroup BlackCrystalsIcon;
    public CanvasGroup ProgressAnimation;

    /// <summary>
    ///   Рамка.
    /// </summary>
    public Image Frame;

    /// <summary>
    /// Chosen by TextColorIndex: 1 selects DevelopedFrame, any other value selects SimpleFrame.
    /// </summary>
    public Sprite SimpleFrame;
    public Sprite DevelopedFrame;

    /// <summary>
    ///   Кнопка.
    /// </summary>
    public MonoBehaviour ClickBinding;

    /// <summary>
    ///   Уровень.
    /// </summary>
    [Header("Level")]
    public Text Level;

    /// <summary>
    /// Same rule as the frame sprite: TextColorIndex 1 gives MaxLevelColor, and every other value,
    /// 0 included, gives ZeroLevelColor.
    /// </summary>
    public Color ZeroLevelColor;
    public Color MaxLevelColor;

    /// <summary>
    ///   Иконка исследования.
    /// </summary>
    [Header("Technology icon")]
    public SpriteLoader SpriteLoader;

    public ImageWithHSL Image;
    /// <summary>
    /// SetIconColor picks one of these in priority order: faded while in progress, disabled when
    /// locked or not developed, enabled otherwise.
    /// </summary>
    public Color EnabledImageColor;
    public Color DisabledImageColor;
    public Color FadedImageColor;

    /// <summary>
    ///   Фон иконки исследования.
    /// </summary>
    [Header("Icon background")]
    public ImageWithHSL Background;

    public Vector3 EnabledBackgroundHsl;
    public Vector3 DisabledBackgroundHsl;
    public Vector3 FadedBackgroundHsl;

    /// <summary>
    ///   Цвета рамки.
    /// </summary>
    [Header("Frame")]
    public List<Image> FrameParts;

    /// <summary>
    /// The Enabled and Disabled colours also tint the five connector lines, chosen by their
    /// *IsActive flags.
    /// </summary>
    public Color DisabledFrameColor;
    public Color EnabledFrameColor;
    public Color BlackCrystalsFrameColor;

    /// <summary>
    ///   Линии.
    /// </summary>
    [Header("Lines")]
    public Image TopLine;

    public Image BottomLine;
    public Image LeftLine;
    public Image RightLine;
    public Image LongLine;

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Null until SetContext receives a non-null context; handlers are attached exactly while this
    /// field holds a context.
    /// </summary>
    private MilitaryTechTreeElementContext _context;

    public void SetContext(MilitaryTechTreeElementContext context)
    {
      // Detaching first matters when one cell is reused for another element, since the old
      // context's changes would otherwise keep redrawing it.
      Unsubscribe();

      _context = context;

      // A null context only drops the reference; the widgets keep the values they were last drawn
      // with.
      if (context == null)
      {
        return;
      }

      // Drawing before subscribing shows the current state at once instead of waiting for the
      // first change event.
      SetData();
      Subscribe();
    }

    private void Subscribe()
    {
      // ProgressTime text is written only from this handler, when Time changes; SetData does not
      // set it.
      _context.Time.OnChange += SetProgressTime;

      _context.IsInProgress.OnChange += SetDynamicData;
      _context.Level.OnChange += SetDynamicData;
      _context.IsLocked.OnChange += SetDynamicData;

      _context.LeftIsActive.OnChange += SetLinesData;
      _context.RightIsActive.OnChange += SetLinesData;
      _context.TopIsActive.OnChange += SetLinesData;
      _context.BottomIsActive.OnChange += SetLinesData;
      _context.LongIsActive.OnChange += SetLinesData;

      // A change of IsDataExists redraws only the static data and the click binding, not the
      // dynamic state or the lines.
      _context.IsDataExists.OnChange += SetStaticData;
    }

    /// <summary>
    /// Must remove exactly the handlers Subscribe adds; any handler left out here would keep firing
    /// for a context the cell no longer shows.
    /// </summary>
    private void Unsubscribe()
    {
      if (_context == null)
      {
        return;
      }

      _context.Time.OnChange -= SetProgressTime;

      _context.IsInProgress.OnChange -= SetDynamicData;
      _context.Level.OnChange -= SetDynamicData;
      _context.IsLocked.OnChange -= SetDynamicData;

      _context.LeftIsActive.OnChange -= SetLinesData;
      _context.RightIsActive.OnChange -= SetLinesData;
      _context.TopIsActive.OnChange -= SetLinesData;
      _context.BottomIsActive.OnChange -= SetLinesData;
      _context.LongIsActive.OnChange -= SetLinesData;

      _context.IsDataExists.OnChange -= SetStaticData;
    }

    private void SetData()
    {
      if (_context == null)
      {
        Log.Error("MilitaryTechTreeElementContext is not found");
        return;
      }

      SetStaticData();
      SetDynamicData();
      SetLinesData();
    }

    private void SetStaticData()
    {
      // If any one of these four widgets is missing, the whole static update is skipped, including
      // the ClickBinding toggle below.
      if (Data == null || SpriteLoader == null || Name == null || BlackCrystalsIcon == null)
      {
        Log.Error("Not all components");
        return;
      }

      // Alpha 0 hides the common elements of a slot that has no data.
      Data.alpha = _context.IsDataExists ? 1 : 0;

      if (_context.IsDataExists)
      {
        // The icon sprite is looked up by the tech id's string form, and the name has to be set
        // before Load.
        SpriteLoader.SpriteName = _context.TechId.Value.ToString();
        SpriteLoader.Load();
        Name.text = _context.Name;
        SetVisibility(BlackCrystalsIcon, _context.IsBlackCrystalElement);
      }

      if (ClickBinding != null)
      {
        // Disabled for empty slots so the cell ignores clicks.
        ClickBinding.enabled = _context.IsDataExists.Value;
      }
    }

    private void SetDynamicData()
    {
      SetLevel();
      SetFrameState();
      SetIconColor();
      SetProgressState();
      SetAvailabilityState();
    }

    private void SetLinesData()
    {
      if (TopLine == null || BottomLine == null || LeftLine == null || RightLine == null || LongLine == null)
      {
        Log.Error("Not all components");
        return;
      }

      // Colour comes from the *IsActive flags while visibility comes from Top, Bottom, Left, Right
      // and Long, so a line can be visible yet drawn in the disabled colour.
      TopLine.color = _context.TopIsActive ? EnabledFrameColor : DisabledFrameColor;
      BottomLine.color = _context.BottomIsActive ? EnabledFrameColor : DisabledFrameColor;
      LeftLine.color = _context.LeftIsActive ? EnabledFrameColor : DisabledFrameColor;
      RightLine.color = _context.RightIsActive ? EnabledFrameColor : DisabledFrameColor;
      LongLine.color = _context.LongIsActive ? EnabledFrameColor : DisabledFrameColor;

      // Visibility has to be applied after the colours above, because assigning a colour also
      // replaces its alpha.
      SetVisibility(TopLine, _context.Top);
      SetVisibility(BottomLine, _context.Bottom);
      SetVisibility(LeftLine, _context.Left);
      SetVisibility(RightLine, _context.Right);
      SetVisibility(LongLine, _context.Long);
    }

    private void SetLevel()
    {
      if (Level == null)
      {
        Log.Error("Level is not found");
        return;
      }

      Level.text = _context.Level;
      Level.color = _context.TextColorIndex.Value == 1 ? MaxLevelColor : ZeroLevelColor;
    }

    private void SetFrameState()
    {
      if (Frame != null)
      {
        Frame.sprite = _context.TextColorIndex.Value == 1 ? DevelopedFrame : SimpleFrame;
      }

      Color color;
      // Locked wins over the black-crystal colour, which in turn wins over the enabled colour.
      if (_context.IsLocked)
      {
        color = DisabledFrameColor;
      }
      else if (_context.IsBlackCrystalElement)
      {
        color = BlackCrystalsFrameColor;
      }
      else
      {
        color = EnabledFrameColor;
      }

      if (FrameParts != null)
      {
        // Every entry of FrameParts has to be non-null; entries are not checked.
        foreach (var element in FrameParts)
        {
          element.color = color;
        }
      }
    }

    private void SetIconColor()
    {
      if (Image == null)
      {
        Log.Error("Image is not found");
        return;
      }

      // An item that is both locked and in progress shows the faded colour, because progress is
      // checked first.
      if (_context.IsInProgress)
      {
        Image.color = FadedImageColor;
      }
      else if (_context.IsLocked || !_context.IsDeveloped)
      {
        Image.color = DisabledImageColor;
      }
      else
      {
        Image.color = EnabledImageColor;
      }
    }

    private void SetProgressState()
    {
      if (ProgressAnimation == null)
      {
        Log.Error("ActiveResearchGlow is not found");
        return;
      }

      SetVisibility(ProgressAnimation, _context.IsInProgress);
    }

    private void SetAvailabilityState()
    {
      if (Lock == null || StatusText == null)
      {
        Log.Error("Not all components");
        return;
      }

      SetVisibility(Lock, _context.IsLocked);
      // The status text is hidden during progress even when the element is available.
      SetVisibility(StatusText, _context.IsAvailable && !_context.IsInProgress);
    }

    private void SetProgressTime()
    {
      if (ProgressTime == null)
      {
        Log.Error("Component is not found");
        return;
      }

      ProgressTime.text = _context.Time.Value;
    }

    private static void SetVisibility(Graphic graphic, bool enable)
    {
      // Only alpha changes; the RGB set elsewhere, for example by SetLinesData, is kept.
      var color = graphic.color;
      color.a = enable ? 1 : 0;
      graphic.color = color;
    }

    private static void SetVisibility(CanvasGroup group, bool enable)
    {
      group.alpha = enable ? 1 : 0;
    }
  }
}
