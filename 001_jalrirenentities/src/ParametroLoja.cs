/*
 * Carries one store parameter: its name, the field it maps to, the Filial it belongs to, its
 * current value, a status string and a flag saying whether it may be changed. Every property
 * passes straight through to its field without validation.
 */
using System;

namespace jalriren.entities
{
    public class ParametroLoja
    {
        private string _campo;
        private string _parametro;
        private Filial _filial;
        private string _valorAtual;
        /// <summary>
        /// Defaults to false. The class never reads this flag itself, so any enforcement is up to
        /// the code that reads PermiteAlterar.
        /// </summary>
        private bool _permiteAlterar;
        private String _status;

        public ParametroLoja()
        {
        }
        public ParametroLoja(String parametro, String campo)
        {
        }
        public ParametroLoja(String parametro, String valorAtual, String campo)
        {
        }

        public String Campo
        {
            get { return this._campo; }
            set { this._campo = value; }
        }
        public String Parametro
        {
            get { return this._parametro; }
            set { this._parametro = value; }
        }
        public Filial Filial
        {
            get { return this._filial; }
            set { this._filial = value; }
        }
        public String ValorAtual
        {
            get { return this._valorAtual; }
            set { this._valorAtual = value; }
        }

        public bool PermiteAlterar
        {
            get { return this._permiteAlterar; }
            set { this._permiteAlterar = value; }
        }
        public String Status
        {
            get { return this._status; }
            set { this._status = value; }
        }
    }
}
