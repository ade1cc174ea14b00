/*
 * One payment installment: bank, agency, account, CMC7 code, card administrator, approval, date,
 * period, number, type, value, returned change, return and credit values, and an installment
 * count. TypeDesc is the only read-only member.
 */
using System;

namespace jalriren.data
{	
	public interface IParcela
	{
        string Account { get; set; }
        string AdminCard { get; set; }
        string Agency { get; set; }
        string Approve { get; set; }
        string Bank { get; set; }
        string Cambio { get; set; }
        bool ChangeDate { get; set; }
        bool AVista { get; set; }
        string CodCmc7 { get; set; }
        DateTime Date { get; set; }
        string ParcelNum { get; set; }
        int Period { get; set; }
        string Title { get; set; }
        string Key { get; set; }
        string Type { get; set; }
        string TypeDesc { get; }
        double Value { get; set; }
        double ReturnMoney { get; set; }
        int Devolucao { get; set; }
        bool Credito { get; set; }
        int QtdParcels { get; set; }
	}
}
