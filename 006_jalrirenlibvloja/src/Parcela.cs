/*
 * Holds one payment installment of a sale: its amount, due date, one-letter payment-type code,
 * cheque and card details, and flags. All members are plain get/set properties over private
 * fields, with no validation. The only derived values are TypeDesc, which turns the Type code into
 * a fixed Portuguese label, and the Period setter, which also moves Date. The constructor sets its
 * defaults through the properties, so setting Period there already stamps Date with today.
 */
using System;
using jalriren.data;

namespace jalriren.libvloja
{
    public class Parcela : IParcela
    {
        /// <summary>
        /// Backing fields for the properties below. Key, Devolucao and Credito are not touched by
        /// the constructor, so they start as null, 0 and false.
        /// </summary>
        private string _mParcelNum;
        private int _mPeriod;
        private int _mQtdParcels;
        private double _mValue;
        private string _mCambio;
        private string _mType;
        private bool _mChangeDate;
        private bool _mAVista;
        private DateTime _mDate;
        private string _mBank;
        private string _mAgency;
        private string _mAccount;
        private string _mTitle;
        private string _mKey;
        private string _mCodCmc7;
        private string _mAdminCard;
        private string _mApprove;
        private bool _mCredito;
        private int _mDevolucao;


        /// <summary>
        /// Most strings start empty, but Approve and AdminCard start null, so code reading those
        /// two can get null. Cambio starts as "R$" and QtdParcels as 1. Period = 0 sets Date to
        /// today through its setter, and ReturnMoney keeps the double default of 0.
        /// </summary>
        public Parcela()
        {
            ParcelNum = "";
            Type = "";
            Period = 0;
            Value = 0;
            ChangeDate = false;
            Cambio = "R$";
            Bank = "";
            Agency = "";
            Account = "";
            Title = "";
            CodCmc7 = "";
            AVista = false;
            Approve = null;
            AdminCard = null;
            QtdParcels = 1;
        }

        /// <summary>
        /// Read-only label, recomputed from Type on every read by an exact, case-sensitive match on
        /// a single letter. A lowercase letter, an unknown code, an empty Type or a null Type all
        /// fall to the default and yield an empty string. Nothing is cached, so changing Type
        /// changes this value at once.
        /// </summary>
        public string TypeDesc
        {
            get
            {
                switch (Type)
                {
                    case "A":
                        return "Cartao de Crédito POS";

                    case "B":
                        return "Cartão Crédito Manual";

                    case "C":
                        return "Cheque à Vista";

                    case "D":
                        return "Dinheiro";

                    case "E":
                        return "Cartão de Débito";

                    case "F":
                        return "Vale Funcionário";

                    case "I":
                        return "Cartão Crédio PDV";

                    case "J":
                        return "Duplicata";

                    case "K":
                        return "Cartão Débito PDV";

                    case "M":
                        return "Outras Moedas";

                    case "P":
                        return "Cheque à Prazo";

                    case "R":
                        return "Vale Produto";

                    case "V":
                        return "Vale Cliente";

                    case "X":
                        return "Brindes / Doação promocional";

                    case "Q":
                        return "Dif Caixa";

                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Plain storage, but the Period setter also writes it. A Date set before Period is
        /// therefore overwritten, while one set afterwards is kept.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _mDate;
            }

            set
            {
                _mDate = value;
            }
        }

        public double Value
        {
            get
            {
                return _mValue;
            }

            set
            {
                _mValue = value;
            }
        }

        /// <summary>
        /// Auto-property with no backing field among those declared above; the constructor leaves
        /// it at 0.
        /// </summary>
        public double ReturnMoney
        {
            get;
            set;
        }

        public bool ChangeDate
        {
            get
            {
                return _mChangeDate;
            }

            set
            {
                _mChangeDate = value;
            }
        }

        public bool AVista
        {
            get
            {
                return _mAVista;
            }

            set
            {
                _mAVista = value;
            }
        }

        public string Title
        {
            get
            {
                return _mTitle;
            }

            set
            {
                _mTitle = value;
            }
        }

        public string Key
        {
            get
            {
                return _mKey;
            }

            set
            {
                _mKey = value;
            }
        }

        public string CodCmc7
        {
            get
            {
                return _mCodCmc7;
            }

            set
            {
                _mCodCmc7 = value;
            }
        }

        public string Type
        {
            get
            {
                return _mType;
            }

            set
            {
                _mType = value;
            }
        }

        public string Bank
        {
            get
            {
                return _mBank;
            }

            set
            {
                _mBank = value;
            }
        }

        public string Agency
        {
            get
            {
                return _mAgency;
            }

            set
            {
                _mAgency = value;
            }
        }

        public string ParcelNum
        {
            get
            {
                return _mParcelNum;
            }

            set
            {
                _mParcelNum = value;
            }
        }

        /// <summary>
        /// Number of days from today to the due date. Setting it also recomputes Date as
        /// DateTime.Today plus that many days, so Period = 30 gives a Date 30 days from today at
        /// midnight, and a negative value gives a past date. Date then stays fixed as days pass
        /// until Period is set again.
        /// </summary>
        public int Period
        {
            get
            {
                return _mPeriod;
            }

            set
            {
                _mPeriod = value;
                Date = DateTime.Today.AddDays(value);
            }
        }

        public string Account
        {
            get
            {
                return _mAccount;
            }

            set
            {
                _mAccount = value;
            }
        }

        public string Approve
        {
            get
            {
                return _mApprove;
            }

            set
            {
                _mApprove = value;
            }
        }

        public string Cambio
        {
            get
            {
                return _mCambio;
            }

            set
            {
                _mCambio = value;
            }
        }

        public string AdminCard
        {
            get
            {
                return _mAdminCard;
            }

            set
            {
                _mAdminCard = value;
            }
        }

        public int Devolucao
        {
            get
            {
                return _mDevolucao;
            }

            set
            {
                _mDevolucao = value;
            }
        }

        /// <summary>
        /// Number of installments. It defaults to 1 in the constructor and is stored as given, with
        /// no check against zero or negative values.
        /// </summary>
        public int QtdParcels
        {
            get
            {
                return _mQtdParcels;
            }

            set
            {
                _mQtdParcels = value;
            }
        }

        public bool Credito
        {
            get
            {
                return _mCredito;
            }

            set
            {
                _mCredito = value;
            }
        }
    }
}
