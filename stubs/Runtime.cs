// Stand-in for the scripting runtime (UnityScript.Lang and Boo.Lang.Runtime), written from the scripts' calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityScript.Lang
{
	/// <summary>The scripts' dynamic list: grows and shrinks, holds anything.</summary>
	public class Array : IEnumerable
	{
		readonly List<object> items = new List<object>();

		public Array()
		{
		}

		/// <summary>An array of <paramref name="count"/> nulls.</summary>
		public Array(int count)
		{
			for (int i = 0; i < count; i++)
				items.Add(null);
		}

		public Array(params object[] items)
		{
			if (items != null)
				this.items.AddRange(items);
		}

		public Array(IEnumerable items)
		{
			if (items != null)
				foreach (object item in items)
					this.items.Add(item);
		}

		public int length
		{
			get { return items.Count; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				if (value < items.Count)
					items.RemoveRange(value, items.Count - value);
				while (items.Count < value)
					items.Add(null);
			}
		}

		public object this[int index]
		{
			get { return items[index]; }
			set
			{
				while (items.Count <= index)
					items.Add(null);
				items[index] = value;
			}
		}

		public void Add(object value)
		{
			items.Add(value);
		}

		/// <summary>Appends the value and returns the new length.</summary>
		public int Push(object value)
		{
			items.Add(value);
			return items.Count;
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		/// <summary>A new array: this one's elements, then each argument's elements (an argument that is not a collection is added as one element).</summary>
		public Array Concat(params object[] values)
		{
			Array result = new Array((IEnumerable)items);
			if (values != null)
				foreach (object value in values)
				{
					if (value is IEnumerable enumerable && !(value is string))
						foreach (object item in enumerable)
							result.items.Add(item);
					else
						result.items.Add(value);
				}
			return result;
		}

		/// <summary>A typed built-in array of the elements, each converted to <paramref name="type"/>.</summary>
		public System.Array ToBuiltin(Type type)
		{
			System.Array result = System.Array.CreateInstance(type, items.Count);
			for (int i = 0; i < items.Count; i++)
				result.SetValue(Boo.Lang.Runtime.RuntimeServices.Coerce(items[i], type), i);
			return result;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	/// <summary>The members UnityScript adds to built-in types.</summary>
	public static class Extensions
	{
		public static int get_length(System.Array array)
		{
			return array.Length;
		}
	}

	/// <summary>Late-bound calls made by UnityScript code.</summary>
	public class UnityRuntimeServices
	{
		/// <summary>Calls a method by name; an IEnumerator returned on a script (<paramref name="scriptBase"/>) starts as its coroutine.</summary>
		public static object Invoke(object target, string name, object[] args, Type scriptBase)
		{
			object result = Boo.Lang.Runtime.RuntimeServices.Invoke(target, name, args);
			if (result is IEnumerator && scriptBase != null && scriptBase.IsInstanceOfType(target)
				&& target is UnityEngine.MonoBehaviour)
				return ((UnityEngine.MonoBehaviour)target).StartCoroutine((IEnumerator)result);
			return result;
		}

		/// <summary>The value of a property or field, whatever its access.</summary>
		public static object GetProperty(object target, string name)
		{
			return Boo.Lang.Runtime.RuntimeServices.GetMemberValue(target, name);
		}

		/// <summary>An enumerator over a collection (a Transform gives its children) that <see cref="Update"/> can write back into.</summary>
		public static IEnumerator GetEnumerator(object obj)
		{
			if (obj == null)
				throw new NullReferenceException("Cannot iterate over null.");
			if (obj is IList list && !list.IsReadOnly)
				return new ListEnumerator(list);
			if (obj is IEnumerable enumerable)
				return enumerable.GetEnumerator();
			if (obj is IEnumerator enumerator)
				return enumerator;
			throw new ArgumentException("'" + obj.GetType() + "' cannot be iterated over.");
		}

		/// <summary>Writes the loop variable back into the element the enumerator is at (lists only; others are left as they are).</summary>
		public static void Update(IEnumerator enumerator, object newValue)
		{
			if (enumerator is ListEnumerator e)
				e.Set(newValue);
		}

		/// <summary>Writes each modified value-type copy back into the member it came from, innermost first, stopping at the first reference value (its change already took effect).</summary>
		public static void PropagateValueTypeChanges(ValueTypeChange[] changes)
		{
			if (changes == null)
				return;
			foreach (ValueTypeChange change in changes)
				if (change == null || !change.Propagate())
					break;
		}

		public abstract class ValueTypeChange
		{
			public object Target;
			public object Value;

			protected ValueTypeChange(object target, object value)
			{
				Target = target;
				Value = value;
			}

			/// <summary>Writes the value back; false when there was nothing to write back (the value is not a value type).</summary>
			public abstract bool Propagate();
		}

		public class MemberValueTypeChange : ValueTypeChange
		{
			public string Member;

			public MemberValueTypeChange(object target, string member, object value) : base(target, value)
			{
				Member = member;
			}

			public override bool Propagate()
			{
				if (Value == null || !Value.GetType().IsValueType || Target == null)
					return false;
				Boo.Lang.Runtime.RuntimeServices.SetProperty(Target, Member, Value);
				return true;
			}
		}

		sealed class ListEnumerator : IEnumerator
		{
			readonly IList list;
			int index = -1;

			public ListEnumerator(IList list)
			{
				this.list = list;
			}

			public object Current
			{
				get
				{
					if (index < 0 || index >= list.Count)
						throw new InvalidOperationException("The enumerator is not on an element.");
					return list[index];
				}
			}

			public bool MoveNext()
			{
				if (index < list.Count)
					index++;
				return index < list.Count;
			}

			public void Reset()
			{
				index = -1;
			}

			public void Set(object value)
			{
				if (index < 0 || index >= list.Count)
					return;
				Type elementType = list.GetType().IsArray ? list.GetType().GetElementType() : null;
				list[index] = elementType != null ? Boo.Lang.Runtime.RuntimeServices.Coerce(value, elementType) : value;
			}
		}
	}
}

namespace Boo.Lang
{
	// The scripts import this namespace but call nothing in it; this type only makes it exist.
	internal static class NamespaceMarker
	{
	}
}

namespace Boo.Lang.Runtime
{
	/// <summary>Late binding for the scripts: conversions, calls, members and operators looked up at run time.</summary>
	public static class RuntimeServices
	{
		const BindingFlags AllInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
		const BindingFlags AllStatic = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;

		// Scores for how well an argument fits a parameter; -1 means it does not.
		const int NoFit = -1, ConvertFit = 1, AssignFit = 2, ExactFit = 3;

		/// <summary>The value as <paramref name="type"/>: null stays null, instances pass, numbers convert, conversion operators apply.</summary>
		public static object Coerce(object value, Type type)
		{
			if (value == null || type == null || type == typeof(object) || type.IsInstanceOfType(value))
				return value;
			object converted;
			if (TryConvert(value, type, out converted))
				return converted;
			throw new InvalidCastException("Cannot convert '" + value.GetType() + "' to '" + type + "'.");
		}

		/// <summary>Calls the method <paramref name="name"/> on the target (any access, base types too) that best fits the arguments.</summary>
		public static object Invoke(object target, string name, object[] args)
		{
			if (target == null)
				throw new NullReferenceException("Cannot call '" + name + "' on null.");
			if (args == null)
				args = new object[0];
			Type type = target as Type;
			bool onType = type != null && FindMethods(type, name, args, AllStatic).Count > 0;
			if (!onType)
				type = target.GetType();
			List<MethodBase> candidates = FindMethods(type, name, args, onType ? AllStatic : AllInstance);
			MethodBase best = Choose(candidates, args, out object[] converted);
			if (best == null)
				throw new MissingMethodException(type.FullName, name);
			return Call(best, best.IsStatic ? null : target, converted);
		}

		/// <summary>Sets a property or field, whatever its access, converting the value to its type. A boxed value type is changed in place.</summary>
		public static object SetProperty(object target, string name, object value)
		{
			if (target == null)
				throw new NullReferenceException("Cannot set '" + name + "' on null.");
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo property = FindProperty(t, name);
				if (property != null && property.GetSetMethod(true) != null)
				{
					Call(property.GetSetMethod(true), target, new object[] { ConvertArg(value, property.PropertyType) });
					return value;
				}
				FieldInfo field = t.GetField(name, AllInstance);
				if (field != null)
				{
					field.SetValue(field.IsStatic ? null : target, ConvertArg(value, field.FieldType));
					return value;
				}
			}
			throw new MissingMemberException(target.GetType().FullName, name);
		}

		/// <summary>Applies a binary operator: numbers with promotion (int, long, float, double), strings joined by +, otherwise the operator method of either operand's type.</summary>
		public static object InvokeBinaryOperator(string operatorName, object lhs, object rhs)
		{
			if (IsNumber(lhs) && IsNumber(rhs))
				return NumericOperator(operatorName, lhs, rhs);
			if (operatorName == "op_Addition" && (lhs is string || rhs is string))
				return string.Concat(lhs, rhs);

			List<MethodBase> candidates = new List<MethodBase>();
			object[] args = { lhs, rhs };
			if (lhs != null)
				candidates.AddRange(FindMethods(lhs.GetType(), operatorName, args, AllStatic));
			if (rhs != null && (lhs == null || rhs.GetType() != lhs.GetType()))
				candidates.AddRange(FindMethods(rhs.GetType(), operatorName, args, AllStatic));
			MethodBase best = Choose(candidates, args, out object[] converted);
			if (best != null)
				return Call(best, null, converted);

			switch (operatorName)
			{
				case "op_Equality":
					return Equals(lhs, rhs);
				case "op_Inequality":
					return !Equals(lhs, rhs);
			}
			throw new InvalidOperationException("Operator '" + operatorName + "' is not defined for '"
				+ (lhs == null ? "null" : lhs.GetType().ToString()) + "' and '" + (rhs == null ? "null" : rhs.GetType().ToString()) + "'.");
		}

		/// <summary>Truth of a value: null false, numbers when nonzero, engine objects while alive, other objects true.</summary>
		public static bool ToBool(object value)
		{
			if (value == null)
				return false;
			if (value is bool b)
				return b;
			if (value is UnityEngine.Object engineObject)
				return (bool)engineObject;
			if (IsNumber(value))
				return Convert.ToDouble(value) != 0;
			return true;
		}

		/// <summary>The value as an int; other numbers are converted (fractions cut off).</summary>
		public static int UnboxInt32(object value)
		{
			if (value is int i)
				return i;
			if (value == null)
				throw new NullReferenceException("Cannot convert null to int.");
			if (value is float f)
				return checked((int)f);
			if (value is double d)
				return checked((int)d);
			return Convert.ToInt32(value);
		}

		// ---- shared by UnityScript.Lang ----

		/// <summary>The value of a property or field, whatever its access, looked up from the most derived type.</summary>
		internal static object GetMemberValue(object target, string name)
		{
			if (target == null)
				throw new NullReferenceException("Cannot read '" + name + "' of null.");
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo property = FindProperty(t, name);
				if (property != null && property.GetGetMethod(true) != null)
					return Call(property.GetGetMethod(true), target, new object[0]);
				FieldInfo field = t.GetField(name, AllInstance);
				if (field != null)
					return field.GetValue(field.IsStatic ? null : target);
			}
			throw new MissingMemberException(target.GetType().FullName, name);
		}

		// ---- lookup ----

		static PropertyInfo FindProperty(Type type, string name)
		{
			foreach (PropertyInfo property in type.GetProperties(AllInstance))
				if (property.Name == name && property.GetIndexParameters().Length == 0)
					return property;
			return null;
		}

		/// <summary>Methods named <paramref name="name"/> declared on the type or its bases that take as many arguments as given.</summary>
		static List<MethodBase> FindMethods(Type type, string name, object[] args, BindingFlags flags)
		{
			List<MethodBase> found = new List<MethodBase>();
			for (Type t = type; t != null; t = t.BaseType)
				foreach (MethodInfo method in t.GetMethods(flags))
					if (method.Name == name && !method.ContainsGenericParameters && method.GetParameters().Length >= args.Length)
						found.Add(method);
			return found;
		}

		/// <summary>The candidate whose parameters best fit the arguments (earlier, i.e. more derived, wins ties), with the arguments converted.</summary>
		static MethodBase Choose(List<MethodBase> candidates, object[] args, out object[] converted)
		{
			MethodBase best = null;
			int bestScore = -1;
			converted = null;
			foreach (MethodBase method in candidates)
			{
				ParameterInfo[] parameters = method.GetParameters();
				int score = 0;
				for (int i = 0; i < parameters.Length && score >= 0; i++)
				{
					if (i >= args.Length)
					{
						if (parameters[i].HasDefaultValue || parameters[i].IsOptional)
							continue;
						score = -1;
						break;
					}
					int fit = Fit(args[i], parameters[i].ParameterType);
					score = fit < 0 ? -1 : score + fit;
				}
				// Fewer filled-in defaults is better: an exact arity wins a tie.
				if (score >= 0)
					score = score * 2 + (parameters.Length == args.Length ? 1 : 0);
				if (score > bestScore)
				{
					bestScore = score;
					best = method;
				}
			}
			if (best != null)
			{
				ParameterInfo[] parameters = best.GetParameters();
				converted = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
					converted[i] = i < args.Length ? ConvertArg(args[i], parameters[i].ParameterType)
						: (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : Type.Missing);
			}
			return best;
		}

		static int Fit(object arg, Type parameterType)
		{
			if (parameterType.IsByRef)
				parameterType = parameterType.GetElementType();
			if (arg == null)
				return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null ? AssignFit : NoFit;
			if (arg.GetType() == parameterType)
				return ExactFit;
			if (parameterType.IsInstanceOfType(arg))
				return AssignFit;
			return TryConvert(arg, parameterType, out _) ? ConvertFit : NoFit;
		}

		static object ConvertArg(object arg, Type parameterType)
		{
			if (parameterType.IsByRef)
				parameterType = parameterType.GetElementType();
			if (arg == null || parameterType.IsInstanceOfType(arg))
				return arg;
			if (TryConvert(arg, parameterType, out object converted))
				return converted;
			throw new InvalidCastException("Cannot convert '" + arg.GetType() + "' to '" + parameterType + "'.");
		}

		/// <summary>Numeric and enum conversions, then the conversion operators of either type.</summary>
		static bool TryConvert(object value, Type type, out object converted)
		{
			converted = null;
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (IsNumber(value) || value is bool || value is char)
			{
				if (target.IsEnum)
				{
					converted = Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target)));
					return true;
				}
				if (IsNumericType(target) || target == typeof(bool) || target == typeof(char))
				{
					try
					{
						if (IsIntegral(target) && (value is float || value is double || value is decimal))
							value = Math.Truncate(Convert.ToDouble(value));
						converted = Convert.ChangeType(value, target);
						return true;
					}
					catch (Exception e) when (e is InvalidCastException || e is OverflowException)
					{
						return false;
					}
				}
			}
			if (value is Enum && IsNumericType(target))
			{
				converted = Convert.ChangeType(value, target);
				return true;
			}
			MethodInfo op = FindConversion(value.GetType(), target);
			if (op != null)
			{
				converted = Call(op, null, new object[] { value });
				return true;
			}
			return false;
		}

		static MethodInfo FindConversion(Type from, Type to)
		{
			foreach (string opName in new[] { "op_Implicit", "op_Explicit" })
				foreach (Type owner in new[] { from, to })
					for (Type t = owner; t != null; t = t.BaseType)
						foreach (MethodInfo method in t.GetMethods(AllStatic))
						{
							if (method.Name != opName || !to.IsAssignableFrom(method.ReturnType))
								continue;
							ParameterInfo[] parameters = method.GetParameters();
							if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(from))
								return method;
						}
			return null;
		}

		static object Call(MethodBase method, object target, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		// ---- numbers ----

		static bool IsNumber(object value)
		{
			return value != null && IsNumericType(value.GetType());
		}

		static bool IsNumericType(Type type)
		{
			return IsIntegral(type) || type == typeof(float) || type == typeof(double) || type == typeof(decimal);
		}

		static bool IsIntegral(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return !type.IsEnum;
			}
			return false;
		}

		static object NumericOperator(string op, object lhs, object rhs)
		{
			if (lhs is double || rhs is double || lhs is decimal || rhs is decimal)
				return DoubleOperator(op, Convert.ToDouble(lhs), Convert.ToDouble(rhs));
			if (lhs is float || rhs is float)
			{
				object result = DoubleOperator(op, Convert.ToSingle(lhs), Convert.ToSingle(rhs));
				return result is double d ? (object)(float)d : result;
			}
			if (lhs is long || rhs is long || lhs is ulong || rhs is ulong || lhs is uint || rhs is uint)
				return LongOperator(op, Convert.ToInt64(lhs), Convert.ToInt64(rhs));
			object r = LongOperator(op, Convert.ToInt32(lhs), Convert.ToInt32(rhs));
			return r is long l ? (object)unchecked((int)l) : r;
		}

		static object DoubleOperator(string op, double a, double b)
		{
			switch (op)
			{
				case "op_Addition": return a + b;
				case "op_Subtraction": return a - b;
				case "op_Multiply": return a * b;
				case "op_Division": return a / b;
				case "op_Modulus": return a % b;
				case "op_Exponentiation": return Math.Pow(a, b);
				case "op_LessThan": return a < b;
				case "op_LessThanOrEqual": return a <= b;
				case "op_GreaterThan": return a > b;
				case "op_GreaterThanOrEqual": return a >= b;
				case "op_Equality": return a == b;
				case "op_Inequality": return a != b;
			}
			throw new InvalidOperationException("Operator '" + op + "' is not defined for floating point numbers.");
		}

		static object LongOperator(string op, long a, long b)
		{
			switch (op)
			{
				case "op_Addition": return a + b;
				case "op_Subtraction": return a - b;
				case "op_Multiply": return a * b;
				case "op_Division": return a / b;
				case "op_Modulus": return a % b;
				case "op_Exponentiation": return (long)Math.Pow(a, b);
				case "op_BitwiseAnd": return a & b;
				case "op_BitwiseOr": return a | b;
				case "op_ExclusiveOr": return a ^ b;
				case "op_ShiftLeft": return a << (int)b;
				case "op_ShiftRight": return a >> (int)b;
				case "op_LessThan": return a < b;
				case "op_LessThanOrEqual": return a <= b;
				case "op_GreaterThan": return a > b;
				case "op_GreaterThanOrEqual": return a >= b;
				case "op_Equality": return a == b;
				case "op_Inequality": return a != b;
			}
			throw new InvalidOperationException("Operator '" + op + "' is not defined for integers.");
		}
	}
}
