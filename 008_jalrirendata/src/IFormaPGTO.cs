/*
 * Payment methods are listed in full or by their NFe status flag, which UpdateStatusNFE sets for a
 * single payment method code.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{		
	public interface IFormaPGTO
	{
        List<FormaPGTO> GetByStatusNFE(bool statusnfe);

        List<FormaPGTO> GetAll();

        void UpdateStatusNFE(bool statusnfe, string codFormaPgto);
	}
}
