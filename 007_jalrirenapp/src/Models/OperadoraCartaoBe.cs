/*
 * Card operators (biz.Administradora.GetAllOperadoraCartao / SaveOperadoraCartao).
 */
using System;
using System.Collections.Generic;

namespace jalriren.app.Models
{
    public class OperadoraCartaoBe
    {
        public List<jalriren.entities.OperadoraCartao> GetAll()
        {
            return jalriren.biz.Administradora.GetAllOperadoraCartao();
        }

        public DirectResponse Save(List<jalriren.entities.OperadoraCartao> operadoraCartaos)
        {
            try
            {
                // A null list is saved as an empty one.
                jalriren.biz.Administradora.SaveOperadoraCartao(operadoraCartaos ?? new List<jalriren.entities.OperadoraCartao>());
                // After saving, every operator is reread so the answer shows the stored list.
                return DirectResponseHelper.Response(new { operadoracartao = GetAll(), isValid = true }, true, "Registro salvo com sucesso.", TypeResult.Success);
            }
            catch (Exception ex)
            {
                // A failure still passes true as the second argument, the same as success;
                // TypeResult.Error and the null data mark it as a failure.
                return DirectResponseHelper.Response(null, true, ex.Message, TypeResult.Error);
            }
        }
    }
}
