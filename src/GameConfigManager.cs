using System;
using System.IO;
using System.Reflection;
using Core;

/// <summary>
/// Holds one config section of type TType, saved as XML under the data path and topped up from the
/// app's default section of the same type.
/// </summary>
public class GameConfigManager<TType> : State where TType : XmlSection, new()
{
  protected TType config;
  private bool autoLoadDisabled;
  private bool mergeDefaultsPending = true;

  public TType Config
  {
    get
    {
      // When nothing was loaded, start from a clone of the default section. If that fails too, an
      // empty TType keeps callers from ever getting null. No merge is needed because this already
      // is the default.
      if ((object) this.config == null)
      {
        this.LoadDefaultConfig();
        if ((object) this.config == null)
        {
          global::Core.Globals.TraceMessage(typeof (TType).Name + ": fallback to empty config", (UnityEngine.Object) null);
          this.config = new TType();
        }
        this.mergeDefaultsPending = false;
      }
      else if (this.mergeDefaultsPending)
      {
        // Cleared before saving because save() reads Config again and would otherwise re-enter
        // this branch and recurse.
        this.mergeDefaultsPending = false;
        if ((object) this.config != null)
          GameConfigManager<TType>.MergeMissingFields((object) this.config, (object) global::Bitwise.AppConfig.GetSection<TType>());
        this.save();
      }
      return this.config;
    }
    set => this.config = value;
  }

  public override void OnDeactivate()
  {
    if (State.EnsureRoot<StateInit>().LoadingFinished)
      this.save();
    base.OnDeactivate();
  }

  public override void OnActivate()
  {
    base.OnActivate();
    this.LoadIfEnabled();
  }

  public void save()
  {
    XmlTools.SaveXml(this.GetConfigBasePath() + ".xml", (object) this.Config);
  }

  public void DisableAutoLoad() => this.autoLoadDisabled = true;

  /// <summary>
  /// Fills only null public instance fields declared on the type itself. Non-null values are kept
  /// and recursed into, so nested sections gain new defaults. A mismatched type stops the walk.
  /// </summary>
  private static void MergeMissingFields(object target, object defaults)
  {
    if (target == null || defaults == null || (object) target.GetType() != (object) defaults.GetType())
      return;
    BindingFlags bindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
    foreach (FieldInfo field in target.GetType().GetFields(bindingFlags))
    {
      if (!field.IsNotSerialized)
      {
        object obj1 = field.GetValue(target);
        object obj2 = field.GetValue(defaults);
        if (obj2 != null)
        {
          if (obj1 == null)
            field.SetValue(target, obj2);
          else
            GameConfigManager<TType>.MergeMissingFields(obj1, obj2);
        }
      }
    }
  }

  private string GetConfigBasePath()
  {
    // For example, a data path "/data" and type name "Profiles" give "/data/Profiles", and callers
    // add ".xml".
    return global::Core.Globals.GetDataPath() + "/" + XmlTools.GetXmlTypeName(typeof (TType));
  }

  private void LoadIfEnabled()
  {
    if (this.autoLoadDisabled)
      return;
    this.load();
  }

  private void LoadDefaultConfig()
  {
    this.config = XmlTools.Clone<TType>(global::Bitwise.AppConfig.GetSection<TType>());
    if ((object) this.config != null)
      return;
    global::Core.Globals.ReportError("Failed to load default config", (UnityEngine.Object) null);
  }

  /// <summary>
  /// With no file, config is left unchanged. A file that doesn't cast to TType leaves config null,
  /// so the next Config read falls back to the defaults.
  /// </summary>
  public void load()
  {
    string path = this.GetConfigBasePath() + ".xml";
    if (File.Exists(path))
      this.config = XmlTools.LoadXml(path, (Type) null, true) as TType;
  }
}
