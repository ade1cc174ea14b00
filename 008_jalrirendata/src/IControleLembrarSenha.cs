/*
 * Declares the steps of a ControleLembrarSenha flow. The later steps take only a hash string,
 * while Get takes a whole object.
 */
using jalriren.entities;

namespace jalriren.data
{
    public interface IControleLembrarSenha
    {
        void PrepareNew(ControleLembrarSenha controleLembrarSenha);
        ControleLembrarSenha Get(ControleLembrarSenha controleLembrarSenha);
        /// <summary>
        /// Takes the hash and the senha as two plain strings.
        /// </summary>
        void ChangeStatus(string hash, string senha);
        void revokeResetPassword(string hash);
    }
}
