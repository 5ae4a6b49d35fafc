using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public class TransformProperty : MonoBehaviour
{
    private Vector3 eulerAngle;
    private uint count = 0;

    // Start is called before the first frame update
    private void Start()
    {
        this.eulerAngle = Vector3.zero;
    }

    // Update is called once per frame
    private void Update()
    {
        // count is never incremented here, so this condition always holds and the read runs every
        // frame.
        if (count % 2 == 0)
        {
            //获取inspector中显示的transform属性值
            this.eulerAngle = this.GetInspectorRotationValueMethod();
        }
    }
    /// <summary>
    /// Reads the Euler angles the Inspector displays via non-public Transform members, which differ
    /// from transform.eulerAngles for angles outside 0 to 360.
    /// </summary>
    private Vector3 GetInspectorRotationValueMethod()
    {
        Type type_trans = this.transform.GetType();
        PropertyInfo pi = type_trans.GetProperty("rotationOrder", BindingFlags.Instance | BindingFlags.NonPublic);
        object rotationOrder = pi.GetValue(this.transform, null);

        MethodInfo method_info = type_trans.GetMethod("GetLocalEulerAngles", BindingFlags.NonPublic | BindingFlags.Instance);
        object val = method_info.Invoke(this.transform, new object[] { rotationOrder });

        // Parses the Vector3 string form, e.g. "(10.0, -90.0, 0.0)", which is written with a dot
        // whatever the system's culture, so it is read the same way.
        string vals = val.ToString();
        vals = vals.Replace('(', ' ');
        vals = vals.Replace(')', ' ');
        string[] vs = vals.Split(',');
        return new Vector3(float.Parse(vs[0], CultureInfo.InvariantCulture), float.Parse(vs[1], CultureInfo.InvariantCulture), float.Parse(vs[2], CultureInfo.InvariantCulture));
    }
    public Vector3 GetEulerAngle()
    {
        return this.eulerAngle;
    }
}
