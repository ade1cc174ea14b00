/*
 * Pin-code print queue: saves entries, lists them for a terminais string, marks one printed by int
 * id, and maps a DataTable into entries.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
	public interface IFilaImpressaoPinCode
	{
        void Save(FilaImpressaoPinCode Item);
        List<FilaImpressaoPinCode> GetAll(string terminais);
        void SetImpresso(int id);
        List<FilaImpressaoPinCode> ConvertData(System.Data.DataTable dt);
	}
}
