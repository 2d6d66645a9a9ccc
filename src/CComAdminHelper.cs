/*
 * Declares an empty class with no members, importing the COMAdmin namespace.
 */
using COMAdmin;

namespace K3CloudAssistant.Common
{
    public class CComAdminHelper
    {
    }
}
