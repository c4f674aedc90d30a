/*
 * A typed alarm rule setting value (null, bool, int, double, string or a set of attribute filter
 * conditions) with value equality. Auto and the implicit operators create instances. TryGetValue
 * and GetValue read them back using invariant-culture conversions, and ToSerializableString gives
 * their text. AttributeFilterConditions is itself a PropertyValue whose Value is null; its
 * conditions live in its own array, so it overrides text, equality and hashing.
 * AttributeFilterCondition holds either an operation with a value or a special operation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;

/// <summary>
///     The value of an alarm rule setting.
/// </summary>
public class PropertyValue : IEquatable<PropertyValue>
{
    public enum ValueType
    {
        Null,
        Bool,
        Int32,
        Double,
        String,
        AttributeFilterConditions
    }

    /// <summary>
    /// Shared instance that Auto(null) and the string conversion of null both return.
    /// </summary>
    public static readonly PropertyValue Null = new PropertyValue(ValueType.Null, null);

    /// <summary>
    /// Protected, so only the factory members and subclasses pair a Type with a Value; nothing
    /// checks that the two match.
    /// </summary>
    protected PropertyValue(ValueType type, object value)
    {
        Type = type;
        Value = value;
    }

    public ValueType Type { get; }

    public object Value { get; }

    /// <summary>
    ///     Creates the value of the matching type; whole numbers within the range of <see cref="int" /> (as JSON gives them) become <see cref="ValueType.Int32" />.
    /// </summary>
    public static PropertyValue Auto(object value)
    {
        switch (value)
        {
            case null:
                return Null;
            case PropertyValue propertyValue:
                return propertyValue;
            case bool boolValue:
                return boolValue;
            case int intValue:
                return intValue;
            // A long such as 42 becomes Int32 42; one such as 3000000000 fails this guard and
            // becomes Double 3000000000 in the next case.
            case long longValue when longValue >= int.MinValue && longValue <= int.MaxValue:
                return (int)longValue;
            // The long reaching this case is always outside the int range; float and decimal also
            // become Double, so 0.5m is read back as a double.
            case double or float or decimal or long:
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            case string stringValue:
                return stringValue;
            default:
                // Any other type, such as a char or a list, is rejected rather than stored as a
                // plain object.
                throw new ArgumentException($"The type {value.GetType()} is not supported as a setting value.", nameof(value));
        }
    }

    public static implicit operator PropertyValue(bool value) => new PropertyValue(ValueType.Bool, value);

    public static implicit operator PropertyValue(int value) => new PropertyValue(ValueType.Int32, value);

    public static implicit operator PropertyValue(double value) => new PropertyValue(ValueType.Double, value);

    /// <summary>
    /// A null string gives Null rather than a String value holding null, so it compares equal to
    /// PropertyValue.Null.
    /// </summary>
    public static implicit operator PropertyValue(string value) => value == null ? Null : new PropertyValue(ValueType.String, value);

    public T GetValue<T>()
    {
        return TryGetValue(out T value) ? value : throw new InvalidCastException($"The {Type} value can't be read as {typeof(T)}.");
    }

    /// <summary>
    ///     Reads the value as <typeparamref name="T" />: numbers convert to each other where no fraction is lost, texts to numbers and enum members, anything to text.
    /// </summary>
    public bool TryGetValue<T>(out T value)
    {
        value = default;
        // Lets callers ask for PropertyValue or AttributeFilterConditions itself, which matters
        // for filter sets, whose Value is null.
        if (this is T self)
        {
            value = self;
            return true;
        }

        // An exact match, such as an Int32 value read as int, needs no conversion.
        if (Value is T typed)
        {
            value = typed;
            return true;
        }

        // Null values and filter sets have nothing to convert, so every other target type fails
        // here, string included.
        if (Value == null)
            return false;

        // A nullable target such as int? is converted to its underlying type; the boxed result
        // then casts to T.
        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        try
        {
            // Strings come from ToSerializableString, so Double 2.5 reads as "2.5" in any culture;
            // enums parse text ignoring case or take the number; an integer target rejects a
            // double with a fraction, so 2.5 fails for int while 2.0 gives 2; all else goes
            // through Convert.ChangeType, so "1.5" reads as double 1.5 and "2.5" fails for int.
            object converted;
            if (target == typeof(string))
                converted = ToSerializableString();
            else if (target.IsEnum)
                converted = Value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt32(Value, CultureInfo.InvariantCulture));
            else if (System.Type.GetTypeCode(target) is >= TypeCode.SByte and <= TypeCode.UInt64 && Value is double number && number != Math.Floor(number))
                return false;
            else
                converted = Convert.ChangeType(Value, target, CultureInfo.InvariantCulture);

            value = (T)converted;
            return true;
        }
        catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException || exception is ArgumentException)
        {
            // Only the four conversion exception types become false; any other exception
            // propagates.
            return false;
        }
    }

    public virtual string ToSerializableString()
    {
        // A null value gives an empty string; a bool gives "True" or "False".
        return Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";
    }

    public bool Equals(PropertyValue other)
    {
        // Type must match too, so Int32 1 and Double 1.0 are unequal even though both read as the
        // int 1.
        return other != null && Type == other.Type && ValueEquals(other);
    }

    protected virtual bool ValueEquals(PropertyValue other) => Equals(Value, other.Value);

    public override bool Equals(object obj) => Equals(obj as PropertyValue);

    public override int GetHashCode() => Type.GetHashCode() ^ (Type == ValueType.AttributeFilterConditions ? 0 : Value?.GetHashCode() ?? 0);

    public override string ToString() => $"{Type}: {ToSerializableString()}";
}

/// <summary>
///     An attribute filter setting: conditions that all must hold.
/// </summary>
public sealed class AttributeFilterConditions : PropertyValue, IReadOnlyCollection<AttributeFilterCondition>
{
    /// <summary>
    /// Shared empty set, used by CharacteristicSearchCriteria when no filter is given.
    /// </summary>
    public static readonly AttributeFilterConditions Empty = new AttributeFilterConditions(Enumerable.Empty<AttributeFilterCondition>());

    private readonly AttributeFilterCondition[] _Conditions;

    public AttributeFilterConditions(IEnumerable<AttributeFilterCondition> conditions)
        : base(ValueType.AttributeFilterConditions, null)
    {
        // Copies into an array and drops nulls, so later changes to the source sequence are not
        // seen; a null sequence throws.
        _Conditions = conditions.Where(c => c != null).ToArray();
    }

    public int Count => _Conditions.Length;

    public IEnumerator<AttributeFilterCondition> GetEnumerator() => ((IEnumerable<AttributeFilterCondition>)_Conditions).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Conditions joined in their order, for example "4 Equal 'x' AND 7 Like 'a'"; an empty set
    /// gives an empty string.
    /// </summary>
    public override string ToSerializableString() => string.Join(" AND ", _Conditions.Select(c => c.ToString()));

    /// <summary>
    /// Order counts: the same conditions in another order are unequal, which matches the
    /// order-sensitive hash below.
    /// </summary>
    protected override bool ValueEquals(PropertyValue other) => other is AttributeFilterConditions conditions && _Conditions.SequenceEqual(conditions._Conditions);

    /// <summary>
    /// Starts from the count and folds in each condition as hash * 31 + its hash; an empty set
    /// hashes to 0.
    /// </summary>
    public override int GetHashCode() => _Conditions.Aggregate(Count, (hash, condition) => hash * 31 + condition.GetHashCode());
}

/// <summary>
///     A condition on one attribute: an operation with a value, or a special operation.
/// </summary>
public sealed class AttributeFilterCondition : IEquatable<AttributeFilterCondition>
{
    /// <summary>
    /// SpecialOperation is set to None, which ToString uses to choose the operation-with-value
    /// form.
    /// </summary>
    public AttributeFilterCondition(ushort key, Api.DataService.Rest.Operation operation, string value)
    {
        Key = key;
        Operation = operation;
        Value = value;
        SpecialOperation = global::DataService.Rest.SpecialOperation.None;
    }

    /// <summary>
    /// Operation keeps its default member and Value stays null, so two special conditions are equal
    /// exactly when key and special operation match.
    /// </summary>
    public AttributeFilterCondition(ushort key, global::DataService.Rest.SpecialOperation specialOperation)
    {
        Key = key;
        SpecialOperation = specialOperation;
    }

    public ushort Key { get; }

    public Api.DataService.Rest.Operation Operation { get; }

    public global::DataService.Rest.SpecialOperation SpecialOperation { get; }

    public string Value { get; }

    public bool Equals(AttributeFilterCondition other)
    {
        return other != null && Key == other.Key && Operation == other.Operation && SpecialOperation == other.SpecialOperation && Value == other.Value;
    }

    public override bool Equals(object obj) => Equals(obj as AttributeFilterCondition);

    public override int GetHashCode() => Key.GetHashCode() ^ Operation.GetHashCode() ^ SpecialOperation.GetHashCode() ^ (Value?.GetHashCode() ?? 0);

    public override string ToString()
    {
        // Gives for example "12 Equal 'abc'", or the key followed by the special operation's name.
        return SpecialOperation == global::DataService.Rest.SpecialOperation.None ? $"{Key} {Operation} '{Value}'" : $"{Key} {SpecialOperation}";
    }
}
