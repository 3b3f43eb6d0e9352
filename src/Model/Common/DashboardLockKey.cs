/*
 * Lock key that compares by value on its type and its string, so equal keys built separately
 * select the same lock in the singleton provider.
 */
namespace LANDANIX.Module.Dashboard.Model.Common;
public class DashboardLockKey
{
    public string Key { get; private set; }
    public DashboardLockType Type { get; private set; }
    public  DashboardLockKey(DashboardLockType type,string key) 
    {
        // Rejects integers cast to the enum that match none of its members.
        if (!Enum.IsDefined(typeof(DashboardLockType), type))
        {
            throw new ArgumentException($"参数{nameof(type)}传入了一个未定义的枚举值");
        }
        Key = key;
        Type = type;
    }
    public override bool Equals(object obj)
    {
        // 与任何 null 值都不相等
        if (obj == null)
        {
            return false;
        }
        if (obj is not DashboardLockKey other)
        {
            return false;
        }
        // Equal only when both Key and Type match; GetHashCode combines the same two fields, so
        // equal keys hash alike in dictionaries.
        if (this.Key.Equals(other.Key))
        {
            return Type.Equals(other.Type);
        }
        return false;
    }
    public override int GetHashCode()
    {
        return HashCode.Combine(Key, Type);
    }
}
