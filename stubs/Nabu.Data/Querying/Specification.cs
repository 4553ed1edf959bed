// Remplaçant de Nabu.Data (aucun registre ne le sert) : critère et pagination d'une requête.
using System;
using System.Linq.Expressions;

namespace Nabu.Data.Querying
{
    public class Specification<T>
    {
        public Expression<Func<T, bool>>? Critere { get; }
        public int Saut { get; private set; }
        public int Taille { get; private set; }
        /// <summary>
        /// La pagination ne s'applique que tant que ce drapeau est levé
        /// </summary>
        public bool IsPagingEnabled { get; set; }

        public Specification(Expression<Func<T, bool>>? critere = null)
        {
            Critere = critere;
        }

        public void Paginer(int saut, int taille)
        {
            Saut = saut;
            Taille = taille;
            IsPagingEnabled = true;
        }
    }
}
