/// <summary>
/// Mutable property bag with no validation; every member defaults to null or zero until assigned,
/// so a zero rank cannot be told apart from one never set.
/// </summary>
public class UserData
{
    private string dwa;
    private System.Nullable<System.DateTime> dwb;
    private string dwc;
    private string dwd;
    private string dwe;
    private int dwf;
    private int dwg;
    private int dwh;
    private int dwi;
    private int dwj;
    private int dwk;
    private int dwl;
    public string Name { get { return dwa; } set { dwa = value; } }
    /// <summary>
    /// Nullable, so a staff member with no hire date stays null rather than DateTime.MinValue.
    /// </summary>
    public System.Nullable<System.DateTime> entryTime { get { return dwb; } set { dwb = value; } }
    /// <summary>
    /// Service time is held as preformatted strings, never computed from entryTime here.
    /// </summary>
    public string SerivceDay { get { return dwc; } set { dwc = value; } }
    public string SerivceYear { get { return dwd; } set { dwd = value; } }
    public string SerivceDate { get { return dwe; } set { dwe = value; } }
    public int Sort { get { return dwf; } set { dwf = value; } }
    public int Integral { get { return dwg; } set { dwg = value; } }
    public int IntegralSort { get { return dwh; } set { dwh = value; } }
    public int AddIntegral { get { return dwi; } set { dwi = value; } }
    public int AddIntegralSort { get { return dwj; } set { dwj = value; } }
    public int DelIntegral { get { return dwk; } set { dwk = value; } }
    public int DelIntegralSort { get { return dwl; } set { dwl = value; } }
    public string num { get; set; }
    public string dept { get; set; }
    public int AddCount { get; set; }
    public int DelCount { get; set; }
}

public class ShowData
{
    private long dwm;
    private string dwn;
    /// <summary>
    /// Typed long, matching the Id of EmployeeData.
    /// </summary>
    public long state { get { return dwm; } set { dwm = value; } }
    public string Name { get { return dwn; } set { dwn = value; } }
}

public class EmployeeData
{
    private long dwo;
    private string dwp;
    private string dwq;
    private string dwr;
    private string dws;
    public long Id { get { return dwo; } set { dwo = value; } }
    public string Name { get { return dwp; } set { dwp = value; } }
    public string ReportDay { get { return dwq; } set { dwq = value; } }
    /// <summary>
    /// Points and rank are strings here, unlike the int fields of UserData, so callers must parse
    /// them.
    /// </summary>
    public string Integral { get { return dwr; } set { dwr = value; } }
    public string NumSort { get { return dws; } set { dws = value; } }
    public System.DateTime? Hiredate { get; set; }
    public string No { get; set; }
    public string DepartmentName { get; set; }
}
