using System;

namespace Assets.Core.Model.Utils.Attributes
{
    /// <summary>
    /// Marks the WizardKindId members that are steps of the tutorial wizard.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WizardAttribute : Attribute
    {
    }
}
