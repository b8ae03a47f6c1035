// Stand-in for the .NET Framework's System.Activities.dll (Windows Workflow Foundation 4), which Mono
// does not ship: the members the workflow runtime (001) calls. WorkflowInvoker runs a code activity: it
// binds the inputs to the activity's In and InOut arguments by property name, runs Execute with a
// context holding the argument values, and hands back the Out and InOut arguments by name.
// ActivityXamlServices.Load reads an activity written in XAML (System.Xaml object graph).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Activities
{
    public enum ArgumentDirection
    {
        In,
        Out,
        InOut,
    }

    public abstract class Argument
    {
        internal Argument() { }
        public abstract Type ArgumentType { get; }
        public abstract ArgumentDirection Direction { get; }
        internal object Default;
    }

    public sealed class InArgument<T> : Argument
    {
        public InArgument() { }
        public InArgument(T constValue) { Default = constValue; }
        public static implicit operator InArgument<T>(T constValue) { return new InArgument<T>(constValue); }
        public override Type ArgumentType { get { return typeof(T); } }
        public override ArgumentDirection Direction { get { return ArgumentDirection.In; } }
    }

    public sealed class InOutArgument<T> : Argument
    {
        public InOutArgument() { }
        public override Type ArgumentType { get { return typeof(T); } }
        public override ArgumentDirection Direction { get { return ArgumentDirection.InOut; } }
    }

    public sealed class OutArgument<T> : Argument
    {
        public OutArgument() { }
        public override Type ArgumentType { get { return typeof(T); } }
        public override ArgumentDirection Direction { get { return ArgumentDirection.Out; } }
    }

    public abstract class Activity
    {
        public string DisplayName { get; set; }

        internal virtual void Run(ActivityContext context)
        {
            throw new NotSupportedException("Only code activities run here: " + GetType().FullName);
        }
    }

    public class ActivityContext
    {
        internal readonly Dictionary<Argument, object> Values = new Dictionary<Argument, object>();

        internal ActivityContext() { }

        private object Get(Argument argument)
        {
            if (argument == null)
                throw new ArgumentNullException(nameof(argument));
            object value;
            return Values.TryGetValue(argument, out value) ? value : argument.Default;
        }

        public T GetValue<T>(InArgument<T> argument) { object v = Get(argument); return v == null ? default(T) : (T)v; }
        public T GetValue<T>(InOutArgument<T> argument) { object v = Get(argument); return v == null ? default(T) : (T)v; }
        public T GetValue<T>(OutArgument<T> argument) { object v = Get(argument); return v == null ? default(T) : (T)v; }

        public void SetValue<T>(InOutArgument<T> argument, T value) { Set(argument, value); }
        public void SetValue<T>(OutArgument<T> argument, T value) { Set(argument, value); }

        private void Set(Argument argument, object value)
        {
            if (argument == null)
                throw new ArgumentNullException(nameof(argument));
            Values[argument] = value;
        }
    }

    public sealed class CodeActivityContext : ActivityContext
    {
        internal CodeActivityContext() { }
    }

    public abstract class CodeActivity : Activity
    {
        protected abstract void Execute(CodeActivityContext context);

        internal override void Run(ActivityContext context)
        {
            Execute((CodeActivityContext)context);
        }
    }

    public static class WorkflowInvoker
    {
        public static IDictionary<string, object> Invoke(Activity workflow)
        {
            return Invoke(workflow, new Dictionary<string, object>());
        }

        /// <summary>
        /// Runs the activity with the given inputs (by argument name; a name that is no In or InOut argument
        /// throws ArgumentException) and returns its Out and InOut arguments by name.
        /// </summary>
        public static IDictionary<string, object> Invoke(Activity workflow, IDictionary<string, object> inputs)
        {
            if (workflow == null)
                throw new ArgumentNullException(nameof(workflow));
            var arguments = new Dictionary<string, Argument>();
            foreach (PropertyInfo property in workflow.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!typeof(Argument).IsAssignableFrom(property.PropertyType) || property.GetIndexParameters().Length > 0)
                    continue;
                var argument = property.GetValue(workflow) as Argument;
                if (argument == null && property.CanWrite)
                {
                    argument = (Argument)Activator.CreateInstance(property.PropertyType);
                    property.SetValue(workflow, argument);
                }
                if (argument != null)
                    arguments[property.Name] = argument;
            }

            var context = new CodeActivityContext();
            foreach (var input in inputs ?? new Dictionary<string, object>())
            {
                Argument argument;
                if (!arguments.TryGetValue(input.Key, out argument) || argument.Direction == ArgumentDirection.Out)
                    throw new ArgumentException("The activity has no input argument " + input.Key, nameof(inputs));
                if (input.Value != null && !argument.ArgumentType.IsInstanceOfType(input.Value))
                    throw new ArgumentException("The value of " + input.Key + " is no " + argument.ArgumentType, nameof(inputs));
                context.Values[argument] = input.Value;
            }

            workflow.Run(context);

            var outputs = new Dictionary<string, object>();
            foreach (var argument in arguments.Where(a => a.Value.Direction != ArgumentDirection.In))
            {
                object value;
                context.Values.TryGetValue(argument.Value, out value);
                outputs[argument.Key] = value;
            }
            return outputs;
        }
    }
}

namespace System.Activities.XamlIntegration
{
    public static class ActivityXamlServices
    {
        /// <summary>Reads the activity that a XAML file describes.</summary>
        public static Activity Load(string fileName)
        {
            object root = System.Xaml.XamlServices.Load(fileName);
            var activity = root as Activity;
            if (activity == null)
                throw new InvalidOperationException(fileName + " does not describe an activity");
            return activity;
        }
    }
}
