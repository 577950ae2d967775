// Stand-in for DevExpress (not served by NuGet): POCO view models (ViewModelSource, POCOViewModelAttribute, POCO extensions).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using static System.Reflection.Emit.OpCodes;
using DevExpress.Mvvm.DataAnnotations;

[assembly: InternalsVisibleTo(DevExpress.Mvvm.POCO.PocoFactory.DynamicAssembly)]

namespace DevExpress.Mvvm.DataAnnotations
{
    /// <summary>
    /// Only ImplementINotifyPropertyChanging exists in this stub; DevExpress's attribute also has
    /// ImplementIDataErrorInfo, which makes the generated class validate through data annotations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class POCOViewModelAttribute : Attribute
    {
        public bool ImplementINotifyPropertyChanging { get; set; }
    }
}

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource
    {
        public static T Create<T>() where T : class => (T)Activator.CreateInstance(PocoFactory.Get(typeof(T)));

        // Rebuilds the expression on the generated subclass, so member-init values go through its setters.
        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            var init = constructorExpression.Body as MemberInitExpression;
            var create = init?.NewExpression ?? (NewExpression)constructorExpression.Body;
            var parameters = create.Constructor.GetParameters().Select(p => p.ParameterType).ToArray();
            Expression body = Expression.New(PocoFactory.Get(create.Type).GetConstructor(parameters), create.Arguments);
            if (init != null)
                body = Expression.MemberInit((NewExpression)body, init.Bindings);
            return Expression.Lambda<Func<T>>(body).Compile()();
        }
    }

    public static class POCOViewModelExtensions
    {
        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> propertyExpression)
        {
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            PocoCore.Find(viewModel)?.RaiseChanged(((MemberExpression)body).Member.Name);
        }

        public static void RaisePropertiesChanged<T>(this T viewModel) => PocoCore.Find(viewModel)?.RaiseChanged(string.Empty);

        public static T GetService<T>(this object viewModel) where T : class =>
            viewModel is ISupportServices owner
                ? owner.ServiceContainer.GetService<T>()
                : (viewModel as ISupportParentViewModel)?.ParentViewModel?.GetService<T>();
    }

    // Per-instance state of a generated view model; its interface methods forward here.
    internal sealed class PocoCore : INotifyPropertyChanged, INotifyPropertyChanging, ISupportServices, ISupportParentViewModel
    {
        private static readonly ConditionalWeakTable<object, PocoCore> Cores = new ConditionalWeakTable<object, PocoCore>();
        private readonly object _owner;

        private PocoCore(object owner)
        {
            _owner = owner;
            ServiceContainer = new ServiceContainer(owner);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public IServiceContainer ServiceContainer { get; }

        public object ParentViewModel { get; set; }

        public static PocoCore Of(object owner) => Cores.GetValue(owner, o => new PocoCore(o));

        public static PocoCore Find(object owner) => owner != null && PocoFactory.IsGenerated(owner.GetType()) ? Of(owner) : null;

        public void RaiseChanging(string name) => PropertyChanging?.Invoke(_owner, new PropertyChangingEventArgs(name));

        public void RaiseChanged(string name) => PropertyChanged?.Invoke(_owner, new PropertyChangedEventArgs(name));
    }

    internal static class PocoFactory
    {
        public const string DynamicAssembly = "DevExpress.Stub.POCO";
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly ModuleBuilder Module = AppDomain.CurrentDomain
            .DefineDynamicAssembly(new AssemblyName(DynamicAssembly), AssemblyBuilderAccess.Run).DefineDynamicModule(DynamicAssembly);
        private static readonly Dictionary<Type, Type> Types = new Dictionary<Type, Type>();
        private static readonly MethodInfo CoreOf = typeof(PocoCore).GetMethod(nameof(PocoCore.Of));

        public static bool IsGenerated(Type type)
        {
            lock (Types)
                return type.BaseType != null && Types.TryGetValue(type.BaseType, out var generated) && generated == type;
        }

        public static Type Get(Type type)
        {
            lock (Types)
                return Types.TryGetValue(type, out var generated) ? generated : Types[type] = Build(type);
        }

        /// <summary>
        /// No command properties are built in this stub: DevExpress's ViewModelSource adds a
        /// command for each public method of the view model (Save gives SaveCommand, and a method
        /// returning Task gives an AsyncCommand), so bindings to such names find nothing here; only
        /// the constructors, the interfaces and the setters of bindable properties are generated.
        /// </summary>
        private static Type Build(Type baseType)
        {
            var builder = Module.DefineType(baseType.FullName + "_POCO", TypeAttributes.Public | TypeAttributes.Class, baseType);
            var handlers = new Dictionary<string, Delegate>();
            var implementChanging = baseType.GetCustomAttribute<POCOViewModelAttribute>()?.ImplementINotifyPropertyChanging == true;

            foreach (var ctor in baseType.GetConstructors(Members).Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
            {
                var parameters = ctor.GetParameters().Select(p => p.ParameterType).ToArray();
                var il = builder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters).GetILGenerator();
                il.Emit(Ldarg_0);
                LoadArguments(il, parameters.Length).Emit(Call, ctor);
                il.Emit(Ret);
            }

            var interfaces = new[] { typeof(INotifyPropertyChanged), typeof(ISupportServices), typeof(ISupportParentViewModel) }
                .Concat(implementChanging ? new[] { typeof(INotifyPropertyChanging) } : new Type[0]);
            foreach (var contract in interfaces.Where(i => !i.IsAssignableFrom(baseType)))
            {
                builder.AddInterfaceImplementation(contract);
                foreach (var method in contract.GetMethods())
                {
                    var parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
                    var forward = builder.DefineMethod(contract.Name + "." + method.Name, MethodAttributes.Private | MethodAttributes.Final
                        | MethodAttributes.Virtual | MethodAttributes.NewSlot | MethodAttributes.HideBySig, method.ReturnType, parameters);
                    var il = forward.GetILGenerator();
                    il.Emit(Ldarg_0);
                    il.Emit(Call, CoreOf);
                    LoadArguments(il, parameters.Length).Emit(Callvirt, method);
                    il.Emit(Ret);
                    builder.DefineMethodOverride(forward, method);
                }
            }

            foreach (var property in baseType.GetProperties(Members))
            {
                MethodInfo getter = property.GetGetMethod(true), setter = property.GetSetMethod(true);
                if (getter == null || setter == null || !setter.IsVirtual || setter.IsFinal || setter.IsAbstract || property.GetIndexParameters().Length > 0
                    || !(setter.IsPublic || setter.IsFamily || setter.IsFamilyOrAssembly) || getter.IsPrivate || getter.IsAssembly)
                    continue;
                var type = property.PropertyType;
                var access = setter.IsPublic ? MethodAttributes.Public : MethodAttributes.Family;
                var il = builder.DefineMethod(setter.Name, access | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                    typeof(void), new[] { type }).GetILGenerator();
                var done = il.DefineLabel();
                var comparer = typeof(EqualityComparer<>).MakeGenericType(type);
                il.Emit(Call, comparer.GetProperty("Default").GetGetMethod());
                il.Emit(Ldarg_0);
                il.Emit(Call, getter);
                il.Emit(Ldarg_1);
                il.Emit(Callvirt, comparer.GetMethod("Equals", BindingFlags.Instance | BindingFlags.Public, null, new[] { type, type }, null));
                il.Emit(Brtrue, done);
                // Only OnXChanging(newValue), taking the property's type, and a parameterless
                // OnXChanged() are looked up here, unlike DevExpress, which also accepts a
                // parameterless OnXChanging() and an OnXChanged(oldValue) that receives the
                // previous value; this stub skips those two forms, so they never run.
                EmitHandler(builder, il, handlers, Find(baseType, "On" + property.Name + "Changing", type));
                if (implementChanging)
                    EmitRaise(il, nameof(PocoCore.RaiseChanging), property.Name);
                il.Emit(Ldarg_0);
                il.Emit(Ldarg_1);
                il.Emit(Call, setter);
                EmitHandler(builder, il, handlers, Find(baseType, "On" + property.Name + "Changed"));
                EmitRaise(il, nameof(PocoCore.RaiseChanged), property.Name);
                il.MarkLabel(done);
                il.Emit(Ret);
            }

            var result = builder.CreateType();
            foreach (var handler in handlers)
                result.GetField(handler.Key, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, handler.Value);
            return result;
        }

        private static ILGenerator LoadArguments(ILGenerator il, int count)
        {
            for (short i = 1; i <= count; i++)
                il.Emit(Ldarg, i);
            return il;
        }

        private static MethodInfo Find(Type type, string name, params Type[] parameters)
        {
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethod(name, Members | BindingFlags.DeclaredOnly, null, parameters, null);
                if (method != null && method.ReturnType == typeof(void))
                    return method;
            }
            return null;
        }

        // On…Changing/On…Changed may be private, so they are called through an open delegate kept in a static field.
        private static void EmitHandler(TypeBuilder builder, ILGenerator il, Dictionary<string, Delegate> handlers, MethodInfo method)
        {
            if (method == null)
                return;
            var parameters = method.GetParameters().Select(p => p.ParameterType);
            var type = Expression.GetActionType(new[] { method.DeclaringType }.Concat(parameters).ToArray());
            var field = builder.DefineField("_" + method.Name, type, FieldAttributes.Private | FieldAttributes.Static);
            handlers[field.Name] = Delegate.CreateDelegate(type, method);
            il.Emit(Ldsfld, field);
            il.Emit(Ldarg_0);
            if (method.GetParameters().Length > 0)
                il.Emit(Ldarg_1);
            il.Emit(Callvirt, type.GetMethod("Invoke"));
        }

        private static void EmitRaise(ILGenerator il, string raise, string name)
        {
            il.Emit(Ldarg_0);
            il.Emit(Call, CoreOf);
            il.Emit(Ldstr, name);
            il.Emit(Call, typeof(PocoCore).GetMethod(raise));
        }
    }
}
