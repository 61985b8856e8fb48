/// <summary>
/// Mutable property bag with no validation; every member defaults to null or zero until assigned,
/// so a zero rank cannot be told apart from one never set.
/// </summary>
public class UserData
{
    private string _name;
    private System.Nullable<System.DateTime> _entryTime;
    private string _serivceDay;
    private string _serivceYear;
    private string _serivceDate;
    private int _sort;
    private int _integral;
    private int _integralSort;
    private int _addIntegral;
    private int _addIntegralSort;
    private int _delIntegral;
    private int _delIntegralSort;
    public string Name { get { return _name; } set { _name = value; } }
    /// <summary>
    /// Nullable, so a staff member with no hire date stays null rather than DateTime.MinValue.
    /// </summary>
    public System.Nullable<System.DateTime> entryTime { get { return _entryTime; } set { _entryTime = value; } }
    /// <summary>
    /// Service time is held as preformatted strings, never computed from entryTime here.
    /// </summary>
    public string SerivceDay { get { return _serivceDay; } set { _serivceDay = value; } }
    public string SerivceYear { get { return _serivceYear; } set { _serivceYear = value; } }
    public string SerivceDate { get { return _serivceDate; } set { _serivceDate = value; } }
    public int Sort { get { return _sort; } set { _sort = value; } }
    public int Integral { get { return _integral; } set { _integral = value; } }
    public int IntegralSort { get { return _integralSort; } set { _integralSort = value; } }
    public int AddIntegral { get { return _addIntegral; } set { _addIntegral = value; } }
    public int AddIntegralSort { get { return _addIntegralSort; } set { _addIntegralSort = value; } }
    public int DelIntegral { get { return _delIntegral; } set { _delIntegral = value; } }
    public int DelIntegralSort { get { return _delIntegralSort; } set { _delIntegralSort = value; } }
    public string num { get; set; }
    public string dept { get; set; }
    public int AddCount { get; set; }
    public int DelCount { get; set; }
}

public class ShowData
{
    private long _state;
    private string _name;
    /// <summary>
    /// Typed long, matching the Id of EmployeeData.
    /// </summary>
    public long state { get { return _state; } set { _state = value; } }
    public string Name { get { return _name; } set { _name = value; } }
}

public class EmployeeData
{
    private long _id;
    private string _name;
    private string _reportDay;
    private string _integral;
    private string _numSort;
    public long Id { get { return _id; } set { _id = value; } }
    public string Name { get { return _name; } set { _name = value; } }
    public string ReportDay { get { return _reportDay; } set { _reportDay = value; } }
    /// <summary>
    /// Points and rank are strings here, unlike the int fields of UserData, so callers must parse
    /// them.
    /// </summary>
    public string Integral { get { return _integral; } set { _integral = value; } }
    public string NumSort { get { return _numSort; } set { _numSort = value; } }
    public System.DateTime? Hiredate { get; set; }
    public string No { get; set; }
    public string DepartmentName { get; set; }
}
