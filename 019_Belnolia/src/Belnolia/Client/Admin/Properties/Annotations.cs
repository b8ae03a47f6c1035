using System;
using System.Diagnostics.CodeAnalysis;

namespace Belnolia.Client.Admin.Properties
{
    /// <summary>
    /// Indicates that marked element should be localized or not
    /// </summary>
    /// <example><code>
    /// [LocalizationRequiredAttribute(true)]
    /// class Foo {
    ///   string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All, AllowMultiple=false, Inherited=true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Marking an element with no argument means localization is required.
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        /// <summary>
        /// Fixed by the constructor. UsedImplicitly keeps it from being reported as unused.
        /// </summary>
        [UsedImplicitlyAttribute]
        public bool Required { get; private set; }

        // Prevent from false reporting by R#
        public override bool Equals(object obj)
        {
            // Equal only to another LocalizationRequiredAttribute with the same Required value.
            // Null or any other type is never equal.
            var attribute = obj as LocalizationRequiredAttribute;
            return attribute != null && attribute.Required == Required;
        }   

        /// <summary>
        /// Attribute.GetHashCode is computed from the instance's fields, which include Required's
        /// backing field, so instances that are equal here also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }   
    }

    /// <summary>
    /// Indicates that marked method builds string by format pattern and (optional) arguments.
    /// Parameter, which contains format string, should be given in constructor. The format string
    /// should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form
    /// </summary>
    /// <example><code>
    /// [StringFormatMethodAttribute("message")]
    /// void ShowError(string message, params object[] args) { /* do something */ }
    /// 
    /// void Foo() {
    ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in Format string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple=false, Inherited=true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// formatParameterName names the annotated method's parameter that holds the format string,
        /// not the format string itself.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        [UsedImplicitlyAttribute]
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Carries no data; only its presence on a parameter matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple=false, Inherited=true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        /// <summary>
        /// Indicates that the function argument should be a string literal
        /// and match one of the parameters of the caller function.
        /// <example><code>
        /// void FooMessage(string message, [InvokerParameterName] string methodName = null) {
        ///  /* do something */
        /// }
        /// 
        /// void Foo() {
        ///   FooMessage("error message", "FooMessage"); // ok 
        ///   FooMessage("error message", "FooMesage"); // Warning
        /// }
        /// </code></example> 
        /// </summary>
        public InvokerParameterNameAttribute()
        {
        }
    }

    /// <summary>
    /// Indicates that the function is an invoker of a delegate that implements INotifyPropertyChanged pattern
    /// </summary>
    /// <example><code>
    /// [NotifyPropertyChangedInvocatorAttribute("parameterName")]
    /// void RaisePropertyChangedEvent(string propertyName) 
    /// {
    ///  /* do something */
    /// }
    /// 
    /// void Sample() {
    ///   RaisePropertyChangedEvent(""); // Warning: String literal does not correspond to a parameter name of 'Sample'
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false, Inherited=true)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// Without a name, ParameterName stays null.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        [UsedImplicitlyAttribute]
        public string ParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that marked element can be null val
    /// </summary>
    /// <example><code>
    /// [CanBeNull]
    /// public object Test() {
    ///  return null;
    /// }
    /// 
    /// [CanBeNull]
    /// public string Value { get; set; }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple=false, Inherited=true)]
    public sealed class CanBeNullAttribute : Attribute
    {
        public CanBeNullAttribute()
        {
        }
    }

    /// <summary>
    /// Indicates that marked paramater, method or property can't ne null val
    /// </summary>
    /// <example><code>
    /// [NotNull]
    /// public object Foo() {
    ///   return null; // Warning: Possible 'null' assignment
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple=false, Inherited=true)]
    public sealed class NotNullAttribute : Attribute
    {
        public NotNullAttribute()
        {
        }
    }

    /// <summary>
    /// Describes dependency between method input and output
    /// </summary>
    /// <example>
    /// <para>Function Definition Table syntax:</para>
    /// <list>
    /// <item>FDT			:= FDTRow[;FDTRow]*</item>
    /// <item>FDTRow  		:= Input=>Output | Output &lt;= Input</item>
    /// <item>Input		:= ParameterName: Value[, Input]*</item>
    /// <item>Output		:= [return: ]Value</item>
    /// <item>Value			:= true | false | null | notnull | canbenull</item>
    /// </list>
    /// </example>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited=true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {                
        /// <summary>
        /// fdt follows the grammar above. For example, "s: null =&gt; null" says a null argument s
        /// gives a null result. This overload passes false for forceFullStates.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] string fdt)
            : this(fdt, false)
        {
        }

        public ContractAnnotationAttribute([NotNull] string fdt, bool forceFullStates)
        {
            Fdt = fdt;
            ForceFullStates = forceFullStates;
        }

        public string Fdt { get; private set; }

        public bool ForceFullStates { get; private set; }
    }

    /// <summary>
    /// Indicates that marked element should not be used by 'equals' operation
    /// </summary>
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Interface, AllowMultiple=false, Inherited=true)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
        public CannotApplyEqualityOperatorAttribute()
        {
        }
    }

    /// <summary>
    /// Applied to itself: any class carrying BaseTypeRequired has to derive from Attribute, as this
    /// one does.
    /// </summary>
    [BaseTypeRequired(typeof(Attribute))]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=true, Inherited=true)]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Holds one type per instance. AllowMultiple lets a class require several bases by
        /// repeating the attribute.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseTypes = new []{baseType};
        }

        public Type[] BaseTypes { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked symbol is used implicitly
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple=false, Inherited=true)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
        /// <summary>
        /// Each overload fills the flag it is not given with DEFAULT. The constructors carry
        /// UsedImplicitly themselves so they are not reported as unused.
        /// </summary>
        [UsedImplicitlyAttribute]
        public UsedImplicitlyAttribute()
            : this(ImplicitUseKindFlags.DEFAULT, ImplicitUseTargetFlags.DEFAULT)
        {
        }

        [UsedImplicitlyAttribute]
        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        [UsedImplicitlyAttribute]
        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags)
            : this(useKindFlags, ImplicitUseTargetFlags.DEFAULT)
        {
        }

        [UsedImplicitlyAttribute]
        public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags)
            : this(ImplicitUseKindFlags.DEFAULT, targetFlags)
        {
        }

        [UsedImplicitlyAttribute]
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        [UsedImplicitlyAttribute]
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Should be used on attributes and causes ReSharper not to mark symbols marked with such attributes
    /// as unused (as well as by other <see cref="UsedImplicitlyAttribute"/> usages
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {
        /// <summary>
        /// The AttributeUsage here sets only the targets, so AllowMultiple and Inherited keep their
        /// defaults of false and true.
        /// </summary>
        [UsedImplicitlyAttribute]
        public MeansImplicitUseAttribute()
            : this(ImplicitUseKindFlags.DEFAULT, ImplicitUseTargetFlags.DEFAULT)
        {
        }

        [UsedImplicitlyAttribute]
        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        [UsedImplicitlyAttribute]
        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags)
            : this(useKindFlags, ImplicitUseTargetFlags.DEFAULT)
        {
        }

        [UsedImplicitlyAttribute]
        public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags)
            : this(ImplicitUseKindFlags.DEFAULT, targetFlags)
        {
        }

        [UsedImplicitlyAttribute]
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        [UsedImplicitlyAttribute]
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Carries MeansImplicitUse, so symbols marked PublicApi are not reported as unused. With no
    /// AttributeUsage of its own, it can be placed on any target.
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicApiAttribute : Attribute
    {
        public PublicApiAttribute()
        {
        }
    }

    /// <summary>
    /// Has no members; its presence on a parameter is the whole signal.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited=true)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that method doesn't contain observable side effects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited=true)]
    public sealed class PureAttribute : Attribute
    {
    }
}
