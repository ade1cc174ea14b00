/*
 * Declares a single parameterless contract that returns a CustomerCRM; implementations decide
 * where it comes from.
 */
using System.Data.SqlClient;
using jalriren.entities;

namespace jalriren.data
{
    public interface ICRMBonus
    {
        CustomerCRM GetAuthentication();
    }
}
