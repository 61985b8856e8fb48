using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 员工证件
    /// </summary>
    public class EmployeeCertificates : Basic<long>
    {
    }
}
