/*
 * Holds one recorded hand motion: a title and steps that each carry a delay in milliseconds plus
 * per-servo position and speed lists. Clicking the attached Button passes the motion to
 * Driver_OY.SetRecordMotion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MotionSequences
{
    public int delay;//表示在此序号到达后，经过几ms承接跳转
    //按舵机的顺序控制灵巧手的动作
    public List<int> position;
    public List<int> speed;
}


public class DexterousHandMotion : MonoBehaviour
{
    public string title;
    public string describe;
    public string position_type;  //JSON序列类型
    public MotionSequences[] motionSequences;

    Button button;

    void Start()
    {
        button= transform.GetComponent<Button>();
        button.onClick.AddListener(BtnEvent);
    }

    void Update()
    {
        
    }

    private void BtnEvent()
    {
        Driver_OY.Instance.SetRecordMotion(this,1);
    }
}
