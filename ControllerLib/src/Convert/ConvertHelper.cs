/*
 * Maps DataTable rows to new T objects. The matching properties are found once per table, and each
 * non-null cell is converted to its property's type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace ControllerLib.Business.Convert
{
    /// <summary>
    /// DataTable 转实体列表：列按名称（不分大小写）对应可写属性，值转换为属性类型；空值与无对应列的属性保持默认
    /// </summary>
    public class ConvertHelper<T> where T : new()
    {
        public List<T> ConvertToList(DataTable dt)
        {
            List<T> list = new List<T>();
            // DataColumnCollection.Contains ignores case, so property LineNo matches a column
            // named lineno.
            PropertyInfo[] props = typeof(T).GetProperties().Where(p => p.CanWrite && dt.Columns.Contains(p.Name)).ToArray();
            foreach (DataRow dr in dt.Rows)
            {
                T t = new T();
                foreach (PropertyInfo p in props)
                {
                    object value = dr[p.Name];
                    // A null cell leaves the property at its default; an int stays 0.
                    if (value == DBNull.Value) continue;
                    // For a nullable type such as int?, the underlying int is used for conversion.
                    Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    // Enum values come from the raw number, so 2 becomes the member with value 2.
                    // Other values use ChangeType, so a long 5 becomes int 5. A value that cannot
                    // be converted throws.
                    p.SetValue(t, type.IsEnum ? System.Enum.ToObject(type, value) : System.Convert.ChangeType(value, type));
                }
                list.Add(t);
            }
            return list;
        }
    }
}
