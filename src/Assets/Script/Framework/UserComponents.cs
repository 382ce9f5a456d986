/*
 * Declares attributes that attach descriptive metadata to component classes and fields, plus an
 * empty MonoBehaviour base class. None of the attributes contains logic, so their effect depends
 * entirely on whatever code reads them through reflection.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class ComponentDescriptionAttribute : Attribute
{
    public string Name = String.Empty;
    public string Description = String.Empty;
    public string Tooltip = String.Empty;
    public string WorkingScene = String.Empty;
    public bool TargetUnused = false;
}

/// <summary>
/// AllowMultiple is left at its default of false, so a class can carry this attribute only once.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class HiddenComponentAttribute : Attribute
{
  public bool IsHidden = true;
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class HiddenFieldAttribute : Attribute
{
}

/// <summary>
/// With no AttributeUsage, this attribute gets the defaults: any target, one per element, and
/// inherited.
/// </summary>
public class UserProperty : System.Attribute {
  public String Description = String.Empty;
  /// <summary>
  /// A Group of -1 means no group was set through the constructors.
  /// </summary>
  public int Group = -1;

  public UserProperty() {
  }

  public UserProperty(String description) {
    Description = description;
  }
}

public class UserComponent : System.Attribute {
  public String GroupName = String.Empty;

  public UserComponent() {}

  public UserComponent(String group) {
    GroupName = group;
  }
}

public class UserBase : MonoBehaviour {
}
