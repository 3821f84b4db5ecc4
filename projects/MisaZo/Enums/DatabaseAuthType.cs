/*
 * Three database authentication choices, with DBLogin as the zero default and OS and OSImpersonate
 * numbered 1 and 2.
 */
namespace MisaZo.Enums;

public enum DatabaseAuthType
{
    DBLogin = 0,
    OS,
    OSImpersonate
}
