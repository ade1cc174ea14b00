/*
 * Promotion-engine contract: evaluates an order payload into a RetornoMotorPromocao, syncs
 * discounts and generates data. It reads applied promotions by branch and order, or by branch,
 * number and series for notes.
 */
using System.Collections.Generic;
using jalriren.entities;


namespace jalriren.data
{		
	public interface IMotorPromocao
    {
        RetornoMotorPromocao GetMotorPromocao(DataApiMotor pedido);        
        void SyncMotorPromocao(SyncMotorDesconto syncMotorDesconto);
        void GerarDados(MotorPromocaoDados dados);
        List<MotorPromocaoPedido> GetMotorPromocaoPedido(string codigoFilial, string pedido);
        List<MotorPromocaoPedido> GetMotorPromocaoNotaFiscal(string codigoFilial, string pedido, string serie);
	}
}
