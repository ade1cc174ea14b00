/*
 * Reads and writes inventory counts by building SQL text and running it through a Manager. Most
 * reads wrap one base select (Query) in an outer select that filters, sorts or counts, and
 * ConvertData then turns each row into an Inventario. Items and their sizes load in two stages:
 * one query for the item rows, then one more query per item for its sizes. Save sends a single
 * update-or-insert batch keyed by inventory code and branch code. SaveItemInventario inserts the
 * item row before its size rows, and GetMovimentacoes assembles a four-part union whose 48 size
 * columns come from the string helpers at the end of the class.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    /// <summary>
    /// Implements data.IInventario on top of one Manager and keeps no other state, so instances can
    /// be created per call without side effects.
    /// </summary>
    public class Inventario : data.IInventario
    {
        /// <summary>
        /// Runs every query and command in this class; it is set once by a constructor and never
        /// replaced.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Builds its own Manager for callers that do not supply one.
        /// </summary>
        public Inventario()
            : this(new Manager())
        {
        }

        /// <summary>
        /// Uses the given Manager as is; there is no null check, so a null one only fails at the
        /// first query.
        /// </summary>
        public Inventario(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: O'Brien
        /// becomes O''Brien. A null value stays null, and string.Format writes a null argument as
        /// empty text, so the literal ends up as ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Maps each row of the Query result to an entity, one entity per row. DataRow column
        /// lookup by name ignores case when only one column matches, so upper-case names such as
        /// CODIGO_INVENTARIO find the lower-case aliases in Query.
        /// </summary>
        private static List<entities.Inventario> ConvertData(TableControl source)
        {
            // A database null comes back as DBNull, whose ToString is an empty string, so the text
            // fields get empty strings rather than null. TrimEnd strips the trailing padding from
            // fixed-width columns.
            return
                    source.DataTable.Select()
                    .ToList()
                    .Select(item => new entities.Inventario
                    {
                        Id = item["Id"].ToGuid(),
                        Codigo = item["CODIGO_INVENTARIO"]?.ToString().TrimEnd(),
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString().TrimEnd(),
                            Codigo = item["codigofilial"]?.ToString().TrimEnd()
                        },
                        Descricao = item["DESC_INVENTARIO"]?.ToString().TrimEnd(),
                        Emissao = item["EMISSAO"].ToDateTime(),
                        DataAjuste = item["DATA_AJUSTE"].ToDateTimeNullable(),
                        ArquivoContagem = item["ARQUIVO_CONTAGEM"]?.ToString().TrimEnd(),
                        EstoqueAjustado = item["ESTOQUE_AJUSTADO"].ToBoolean(),
                        Notas = item["OBS"]?.ToString().TrimEnd(),
                        Quantidade = item["QTDE_TOTAL"].ToInt32(0),
                        Responsavel = item["RESPONSAVEL"]?.ToString().TrimEnd(),
                        ResponsavelAjuste = item["RESPONSAVEL_AJUSTE"]?.ToString().TrimEnd(),
                        TodosProdutos = item["TODOS_PRODUTOS"].ToBoolean(),
                        DataSaldo = item["DATA_SALDO"].ToDateTimeNullable(),
                        Setor = new Setor(){Codigo = item["Localizacao"].ToString(), 
                                            Nome = item["Setor"].ToString()}
                    }).ToList();
        }

        /// <summary>
        /// The base select behind Get, GetAll, Count and GetQuery. Outer filters refer to its
        /// aliases, such as codigo_inventario, filial and emissao, so renaming an alias here means
        /// changing those filters too. estoque_ajustado is 1 exactly when DateofAdjustment is set;
        /// responsavel and responsavel_ajuste both come from the creator object c1, and data_saldo
        /// repeats a.Date.
        /// </summary>
        private string Query
        {
            get
            {
                return string.Format(@"
                    select 
                        a.Id,
	                    a1.code as codigo_inventario, 
	                    b1.name as filial, 
	                    b1.Code as codigofilial,
	                    a1.name as desc_inventario, 
	                    c1.name as responsavel, 
	                    a.Date as emissao, 
	                    null as arquivo_contagem, 
	                    a.TotalQtty as qtde_total, 
	                    a.AllProducts as todos_produtos, 
	                    --a.validAndFinished as valido_e_finalizado,
                        a.LocalName as Localizacao,
                        a.DepartmentName as Setor,
	                    a1.description as obs, 
	                    case when a.DateofAdjustment is not null then 1 else 0 end as estoque_ajustado, 
	                    a.DateofAdjustment as data_ajuste, 
	                    c1.name as responsavel_ajuste, 
	                    --a.dateFinalization as data_finalizacao, 
	                    a.Date as data_saldo
                    from inventory a
                    join object a1 on a1.id = a.id
                    join BusinessUnit b on b.ID = a.BusinessUnitID
                    join object b1 on b1.id = b.id
                    join object c1 on c1.id = a1.createdbyid");
            }
        }

        /// <summary>
        /// Builds the filtered select used by GetAll and Count. Every non-blank argument adds one "
        /// and &lt;condition&gt;" fragment, so all criteria must hold together. The conditions use
        /// the aliases of Query, which is why the base select is wrapped as the derived table sw
        /// instead of being given a where clause of its own.
        /// </summary>
        private string GetQuery(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            // With no criteria at all, this base select is returned unchanged, with no where
            // clause and no ordering.
            var query = Query;

            var filter = string.Empty;

            // The search key is matched with LIKE against one string made of several columns
            // joined together. The coalesce calls turn a null branch, description or responsible
            // column into empty text, because in SQL Server adding null to a string normally makes
            // the whole result null.
            if (!string.IsNullOrWhiteSpace(chaves))
                filter += string.Format(" and codigo_inventario + coalesce(filial, '') + coalesce(desc_inventario, '') + coalesce(responsavel, '') + coalesce(responsavel_ajuste, '') like '{0}'", chaves.ToSqlSearchKey());

            // Code, description and branch are exact matches. The branch is compared by name, not
            // by code.
            if (!string.IsNullOrWhiteSpace(codigo))
                filter += string.Format(" and codigo_inventario = '{0}'", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(descricao))
                filter += string.Format(" and desc_inventario = '{0}'", EscapeSql(descricao));

            if (!string.IsNullOrWhiteSpace(filial))
                filter += string.Format(" and filial = '{0}'", EscapeSql(filial));

            // Both date bounds are inclusive and are written through ToSqlString.
            if (emissaoDe != null)
                filter += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte != null)
                filter += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            // Substring(5) removes the leading " and ", which is five characters. For example,
            // codigo "INV1" with filial "Loja" gives the filter " and codigo_inventario = 'INV1'
            // and filial = 'Loja'", which becomes the where clause codigo_inventario = 'INV1' and
            // filial = 'Loja'.
            if (!string.IsNullOrWhiteSpace(filter))
                query = string.Format(@"select * from ({0}) as sw where {1}", query, filter.Substring(5));

            return query;
        }

        /// <summary>
        /// Looks up an inventory by code alone, in every branch. It returns null when no row
        /// matches and the first row when several branches share the code.
        /// </summary>
        public entities.Inventario Get(string codigo)
        {
            var sql = string.Format("select * from ({0}) as si where codigo_inventario = '{1}'", Query, EscapeSql(codigo));

            var result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return result;
        }

        public List<entities.Inventario> GetAll()
        {
            // Lists every inventory with the newest emission date first.
            var sql = string.Format("select * from ({0}) so order by EMISSAO desc", Query);

            var result = ConvertData(_manager.SqlQuery(sql));

            return result;
        }

        /// <summary>
        /// Runs the GetQuery filter and maps each returned row, with no ordering added.
        /// </summary>
        public List<entities.Inventario> GetAll(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var query = GetQuery(chaves, codigo, descricao, filial, emissaoDe, emissaoAte);

            var result = ConvertData(_manager.SqlQuery(query));

            return result;
        }

        /// <summary>
        /// Builds the filter through GetQuery exactly as the six-argument overload does, then maps
        /// the rows the same way.
        /// </summary>
        public List<entities.Inventario> GetAll(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte, string sortExpression, int skip, int take)
        {
            var query = GetQuery(chaves, codigo, descricao, filial, emissaoDe, emissaoAte);

            var result = ConvertData(_manager.SqlQuery(query));

            return result;
        }

        /// <summary>
        /// Counts the rows of the same filtered select that GetAll runs, by wrapping it in
        /// count(0). SqlQueryUniq returns the single value, which ToInt32 converts.
        /// </summary>
        public int Count(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var query = GetQuery(chaves, codigo, descricao, filial, emissaoDe, emissaoAte);

            var result = _manager.SqlQueryUniq(string.Format("select count(0) from ({0}) as sc", query)).ToInt32(0);

            return result;
        }

        /// <summary>
        /// Returns one item per product/color line of the inventory, found by branch name and
        /// inventory code. Each item then costs one more query for its sizes, so n items mean n + 1
        /// queries.
        /// </summary>
        public List<ItemInventario> GetItens(string codigo, string filial)
        {
            var sql = string.Format(@"select 
	                    a1.code as codigo_inventario, 
	                    b1.name as filial, 
	                    g1.code as produto,
	                    f.Code as cor_produto,
	                    d.TotalQtty as qtde
                    from inventory a
                    join object a1 on a1.id = a.id
                    join businessunit b on b.id = a.businessunitid
                    join object b1 on b1.id = b.id
                    join object c1 on c1.id = a1.createdbyid
                    join inventoryitem d on d.inventoryid = a.id
                    join sku e on e.id = d.skuid
                    join productvariant f on f.id = e.productvariantid
                    join product g on g.id = e.productid
                    join object g1 on g1.id = g.id
                    where b1.name = '{0}' and a1.code = '{1}'", EscapeSql(filial), EscapeSql(codigo));
            var source = _manager.SqlQuery(sql);

            var result = new List<ItemInventario>();
            foreach (var row in source.DataTable.Select().ToList())
            {
                // The item carries only the codes and names needed to find its sizes. The empty
                // Tamanhos list is replaced right below.
                var item = new ItemInventario
                {
                    Inventario =
                        new entities.Inventario()
                        {
                            Codigo = row["CODIGO_INVENTARIO"]?.ToString().TrimEnd(),
                            Filial = new entities.Filial()
                            {
                                Nome = row["FILIAL"]?.ToString().TrimEnd(),
                            }
                        },
                    Produto =
                        new entities.Produto()
                        {
                            Codigo = row["PRODUTO"]?.ToString().TrimEnd()
                        },
                    CorProduto =
                        new CorProduto()
                        {
                            Codigo = row["COR_PRODUTO"]?.ToString().TrimEnd(),
                        },
                    Quantidade = row["QTDE"].ToInt32(0),
                    Tamanhos = new List<TamanhoInventario>()
                };
                // GetTamanhos matches the branch on _manager.Config.CodLoja and not on the filial
                // argument of this method. The sizes therefore come from the configured store for
                // this inventory, product and color.
                item.Tamanhos = GetTamanhos(item.Inventario.Codigo, item.Produto.Codigo, item.CorProduto.Codigo);

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Returns one entry per size row of the given inventory, product and color. The size name
        /// comes from the grid item's name and its position from the grid item's code; the branch
        /// is taken from the configured CodLoja.
        /// </summary>
        public List<TamanhoInventario> GetTamanhos(string codigo, string produto, string cor_produto)
        {
            var sql = @"select 
	                            h.Name as nome, h.Code as posicao, d.TotalQtty as quantidade
                            from inventory a
                            join object a1 on a1.id = a.id
                            join businessunit b on b.id = a.businessunitid
                            join object b1 on b1.id = b.id
                            join object c1 on c1.id = a1.createdbyid
                            join inventoryitem d on d.inventoryid = a.id
                            join sku e on e.id = d.skuid
                            join productvariant f on f.id = e.productvariantid
                            join product g on g.id = e.productid
                            join object g1 on g1.id = g.id
                            join GridOfProductItem h on h.ID = e.GridOfProductItemID
                            where b1.code = '" + _manager.Config.CodLoja + @"'	-- filial
                            and a1.Code = '" + EscapeSql(codigo) + @"'		            -- codigo
                            and g1.code = '" + EscapeSql(produto) + @"'		            --produto
                            and f.Code = '" + EscapeSql(cor_produto) + @"'	            --cor
                            ";
            // Each row becomes a TamanhoInventario that holds only a name, a position and a
            // quantity. The ids and barcode stay unset here, unlike in
            // GetTamanhosByItemInventario.
            var source = _manager.SqlQuery(sql);

            var result = new List<TamanhoInventario>();
            foreach (var row in source.DataTable.Select().ToList())
            {
                result.Add(new TamanhoInventario()
                {
                    Tamanho = new entities.Tamanho() { Nome = row["nome"].ToString(), Posicao = row["posicao"].ToInt32(0) },
                    Quantidade = row["quantidade"].ToInt32(0)
                });
            }

            return result;
        }

        /// <summary>
        /// Reads the size rows of one inventory item by its id, joining the SKU through its product
        /// to the grade. Columns with dots in their names, such as [Posicao.Nome], are read back
        /// under those same dotted names.
        /// </summary>
        public List<TamanhoInventario> GetTamanhosByItemInventario(Guid id)
        {
            var sql = $@"
                           select INV.*,[Posicao.Codigo],[Posicao.Nome],CP.[Grade.Nome],CP.[Grade.Codigo] from InventorySKU AS INV 
                            JOIN CSKU CS ON CS.ID  = INV.SKUID
                            JOIN CProduto CP ON CP.ID = CS.[Produto.ID]
                            JOIN CGrade CG ON CG.ID = CP.[Grade.ID]
                            where InventoryItemID = '{id}'    ";

            var source = _manager.SqlQuery(sql);

            var result = new List<TamanhoInventario>();
            foreach (var row in source.DataTable.Select().ToList())
            {
                // Unlike GetTamanhos, this keeps the row, SKU and item ids and the barcode, so the
                // entries can be written back by SaveItemInventario or matched to their stored
                // rows.
                result.Add(new TamanhoInventario()
                {
                    Id = row["Id"].ToGuid(),
                    SkuId = row["SKUID"].ToGuid(),
                    ItemInventaryId = row["InventoryItemID"].ToGuid(),
                    CodigoBarra = row["BarCode"]?.ToString(),
                    Tamanho = new entities.Tamanho()
                    {
                        Nome = row["Posicao.Nome"].ToString(),
                        Posicao = row["Posicao.Codigo"].ToInt32(0)
                    },
                    Quantidade = row["Qtty"].ToInt32(0)
                });
            }

            return result;
        }

        /// <summary>
        /// Writes one inventory header as a single batch. The batch updates the row that matches
        /// the inventory code and branch code, and inserts a new object and inventory row when
        /// nothing matched.
        /// </summary>
        public void Save(entities.Inventario item)
        {

            // Changes the caller's entity: finalizing or cancelling with no DataFinalizacao set
            // stamps the current time on it.
            if ((item.ValidoFinalizado || item.Cancelar) && item.DataFinalizacao == null) item.DataFinalizacao = DateTime.Now;

            // The @@rowcount test must come straight after the update, because it reports the row
            // count of the last statement; zero means no inventory with this code exists in this
            // branch. The update's totalqtty is the sum of every size quantity over all Itens,
            // while the insert uses item.Quantidade. Itens, each item's Tamanhos and Setor must
            // not be null. Booleans are written as the text True or False inside quotes.
            // DataAjuste goes through its default ToString, and a null value becomes ''.
            var sql =
                string.Format(@"update a 
                            set 
                                date = '{0}',
	                            totalqtty = '{1}',
	                            allproducts = '{2}',
	                            checked = '{3}',
	                            dateofadjustment = '{4}',
                                LocalName = '{5}',
                                DepartmentName = '{6}',
                                ResponsibleName = '{7}',
                                --dateFinalization = {8},
                                --validAndFinished = '{9}',
                                IsAdjusted = {10}
                            from inventory a
                            join object a1 on a1.id = a.id
                            join businessunit b on b.id = a.businessunitid
                            join object b1 on b1.id = b.id
                            where a1.code = '{11}'
                                and b1.code = '{12}'
                            if(@@rowcount = 0)
                            begin
	                            declare @id uniqueidentifier, @code varchar(36)
	                            select @id = newid()
                                set @code = '{13}'
	                            insert into object (id, classid, code, name, description, lastfollowupid, pictureid, processmodelid, rate, createdbyid, createdon, modifiedbyid, modifiedon)
	                            values (@id, '7aecd592-409e-48e0-ac34-428353219fca', @code, 'tipo ' + @code, '', null, 'c39ad94f-5ddc-486e-bf7e-a33c1b2b64e1', null, null, '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate(), '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate())

	                            insert into inventory 
		                            (id,businessunitid,date,totalqtty,allproducts,checked,dateofadjustment,LocalName,DepartmentName,ResponsibleName,IsAdjusted)
	                            values 
		                            (@id, 
		                            (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{14}'),
		                            '{15}',
		                            '{16}',
		                            '{17}',
		                            '{18}',
		                            '{19}',
                                    '{20}',
                                    '{21}',
                                    '{22}',
                                    {23}
		                            )
                            end",
                            item.Emissao.ToSqlString(),
                            item.Itens.Sum(obj => obj.Tamanhos.Sum(s => s.Quantidade)),
                            item.TodosProdutos,
                            item.EstoqueAjustado,
                            item.DataAjuste,
                            EscapeSql(item.Setor.Codigo),
                            EscapeSql(item.Setor.Nome),
                            EscapeSql(item.Responsavel),
                            item.DataFinalizacao != null ? $"'{item.DataFinalizacao}'" : "null",
                            item.ValidoFinalizado,
                            item.DataAjuste == null || item.DataAjuste < DateTime.Now.AddYears(-100) ? "'False'" : "'True'",
                            EscapeSql(item.Codigo),
                            EscapeSql(item.Filial?.Codigo),
                            EscapeSql(item.Codigo),
                            EscapeSql(item.Filial?.Codigo),
                            item.Emissao.ToSqlString(),
                            item.Quantidade,
                            item.TodosProdutos,
                            item.EstoqueAjustado,
                            item.DataAjuste,
                            EscapeSql(item.Setor.Codigo),
                            EscapeSql(item.Setor.Nome),
                            EscapeSql(item.Responsavel),
                            item.DataAjuste == null ? "'False'" : "'True'"
                            );
            // The whole batch, update and possible inserts alike, is sent in one SqlExecute call.
            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Inserts one inventory item and then one row per size. item.Inventario.Id and
        /// item.Produto.ID must already be set, because both are written as foreign keys.
        /// </summary>
        public void SaveItemInventario(ItemInventario item)
        {
            // The id is generated here, overwriting any existing one, so that the size rows below
            // can refer to the item before the database has assigned anything.
            item.Id = Guid.NewGuid();

            // The variant is looked up by color code within the product. TOP(1) takes a single
            // match, and when there is no match the subquery gives null.
            string sql = $@"
                   
                        INSERT  INTO  InventoryItem
                            (ID, InventoryID,Qtty,ProductID,ProductVariantID)
                          VALUES (
                            '{item.Id}',
                            '{item.Inventario.Id}', 
                            '{item.Quantidade}',
                            '{item.Produto.ID}',
                             (select  TOP(1) ID FROM CVariante WHERE   CODIGO =  '{EscapeSql(item.CorProduto.Codigo)}' and  [Produto.Id] = '{item.Produto.ID}' ))
                        ";
            // The item row has to exist before the size rows, because each size row points at
            // item.Id.
            _manager.SqlExecute(sql);

            // adiciono os tamanhos
            foreach (var itemTamanho in item.Tamanhos)
            {
                // Each size gets a server-side newId() and the first barcode found for its SKU.
                // SkuId must be filled in, as GetTamanhosByItemInventario does, for both the SKU
                // and the barcode to link.
                string sql2 = $@"  
                        INSERT  INTO  InventorySKU
                            (ID, SKUID, Qtty, InventoryItemID,CreatedOn,ModifiedOn,BarCode)
                          VALUES (
                            newId(),
                            '{itemTamanho.SkuId}',   
                            '{itemTamanho.Quantidade}',
                            '{item.Id}',
                              getdate(),
                             getdate(),
                             (select  top 1 ID from CCodigoBarra  where [SKU.ID] = '{itemTamanho.SkuId}'))
                        ";
                // One command is sent per size, so an item with 10 sizes takes 11 commands in
                // total.
                _manager.SqlExecute(sql2);
            }
               
        }


        /// <summary>
        /// The code goes in as the search-key argument, not as codigo. Matching therefore uses the
        /// LIKE over the combined columns while the branch is compared by exact name, and
        /// FirstOrDefault keeps the first match.
        /// </summary>
        public entities.Inventario Get(string codigo, string filial)
        {
            return GetAll(codigo, "", "", filial, null, null).FirstOrDefault();
        }

        /// <summary>
        /// Removes every item of the inventory that owns itemInventario, not just that one item,
        /// together with their size rows.
        /// </summary>
        public void DeleteItem(ItemInventario itemInventario)
        {
            // Size rows are deleted first because they are found through the item rows. Deleting
            // the items first would leave the subquery empty and the size rows in place.
            var sql = $@" 
                        delete from InventorySKU where InventoryItemID in (select id from InventoryItem where InventoryID = '{itemInventario.Inventario.Id}'  )
                        delete from  InventoryItem where InventoryID = '{itemInventario.Inventario.Id}' 
                    ";

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Lists the stock movements made after the inventory was issued, looking them up by branch
        /// name and inventory code.
        /// </summary>
        public List<entities.Movimentacao> GetMovimentacoes(entities.Inventario inventario)
        {
            var listaMovimentacoes = new List<Movimentacao>();

            var sql = CreateQueryMovimentacoes(inventario.Filial.Nome, inventario.Codigo);

            return ConvertDataMovimentacao(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Builds a union of four selects, one each for Saida, Entrada, Venda and Troca. Each
        /// returns TIPO, product, descriptions, qnt, 48 EN columns and 48 TAMANHO columns, and
        /// union all needs that same column count and order in every part. {1} holds the 48
        /// grade-size columns and appears in each select list and group by; {2} is the branch name,
        /// matched with LIKE '%...%' so partial names also match; {3} is the inventory code.
        /// </summary>
        private string CreateQueryMovimentacoes(string nomeFilial, string codigoInventario)
        {
            // Movements count from the inventory's emission onward. Venda keeps only positive
            // order quantities and Troca only negative ones, and both also require LP.DATA to be
            // later than the emission. Unlike the other parts, {5} and {6} carry no comma before
            // {1}, because their generated fragments already end with one.
            var query = string.Format(@"select	TIPO = 'Saida',
		                                    IP.PRODUTO, 
		                                    P.DESC_PRODUTO, 
		                                    PC.DESC_COR_PRODUTO,
                                            sum(LSP.QTDE_SAIDA) as qnt, 
		                                    {0}, 
	                                        {1} 
			                             from INVENTARIO I
			                                    inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
			                                    inner join LOJA_SAIDAS LS on LS.FILIAL = IP.FILIAL and LS.EMISSAO >= I.EMISSAO
			                                    inner join LOJA_SAIDAS_PRODUTO LSP on LSP.ROMANEIO_PRODUTO = ls.ROMANEIO_PRODUTO and LSP.FILIAL = IP.FILIAL and LSP.COR_PRODUTO = ip.COR_PRODUTO and LSP.PRODUTO = IP.PRODUTO
			                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
			                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
			                                    inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
		                                  where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}'
                                                group by I.EMISSAO, IP.PRODUTO, PC.COR, DESC_PRODUTO, PC.DESC_COR_PRODUTO, {1} 
                                    union all
                                     select 
		                                TIPO = 'Entrada',
		                                        IP.PRODUTO, 
		                                        P.DESC_PRODUTO, 
		                                        PC.DESC_COR_PRODUTO, 
		                                        sum(LE.QTDE_TOTAL) as qnt,
                                                {4}, 
	                                            {1} 
	                                    from LOJA_ENTRADAS le
			                                    inner join INVENTARIO i on le.EMISSAO>= i.emissao
			                                    inner join INVENTARIO_PRODUTO ip on i.CODIGO_INVENTARIO = ip.CODIGO_INVENTARIO and i.FILIAL = ip.FILIAL
			                                    inner join LOJA_ENTRADAS_PRODUTO lep on le.ROMANEIO_PRODUTO = lep.ROMANEIO_PRODUTO and le.FILIAL = lep.FILIAL and lep.PRODUTO = ip.PRODUTO
			                                    inner join FILIAIS f on f.FILIAL = i.FILIAL
			                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
			                                    inner join PRODUTOS_TAMANHOS PT ON p.GRADE = PT.GRADE
			                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
			                                    where i.CODIGO_INVENTARIO = '{3}' and i.FILIAL like '%{2}%'
			                                    group by I.EMISSAO, IP.PRODUTO, PC.COR, DESC_PRODUTO, PC.DESC_COR_PRODUTO, {1}
                                    union all
                                    select	TIPO = 'Venda',
                                            IP.PRODUTO, 
                                            P.DESC_PRODUTO, 
                                            PC.DESC_COR_PRODUTO,
                                            sum(LPP.QTDE) as qnt, 
                                            {5}
                                            {1}
                                         from INVENTARIO I
			                                    inner join FILIAIS F on F.FILIAL = I.FILIAL
                                                inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
                                                inner join LOJA_PEDIDO LP on LP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LP.DATA >= I.EMISSAO
                                                inner join LOJA_PEDIDO_PRODUTO LPP on LPP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LPP.COR_PRODUTO = ip.COR_PRODUTO and LPP.PRODUTO = IP.PRODUTO
                                                inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
                                                inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
                                                inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                          where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}' and LP.DATA > I.EMISSAO and LPP.QTDE > 0
                                                group by I.EMISSAO, IP.PRODUTO, DESC_PRODUTO, PC.COR, PC.DESC_COR_PRODUTO, {1} 
                                        union all
                                        select	TIPO = 'Troca',
                                                IP.PRODUTO, 
                                                P.DESC_PRODUTO, 
                                                PC.DESC_COR_PRODUTO,
                                                sum(LPP.QTDE) as qnt, 
                                                {6}
                                                {1}
                                             from INVENTARIO I
			                                        inner join FILIAIS F on F.FILIAL = I.FILIAL
                                                    inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
                                                    inner join LOJA_PEDIDO LP on LP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LP.DATA >= I.EMISSAO
                                                    inner join LOJA_PEDIDO_PRODUTO LPP on LPP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LPP.COR_PRODUTO = ip.COR_PRODUTO and LPP.PRODUTO = IP.PRODUTO
                                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
                                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
                                                    inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                              where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}' and LP.DATA > I.EMISSAO and LPP.QTDE < 0
                                                    group by I.EMISSAO, IP.PRODUTO, DESC_PRODUTO, PC.COR, PC.DESC_COR_PRODUTO, {1}",                               
                            CreateSizeFields("sum(LSP.EN{0}) AS EN{0}"),
                            CreateSizeFields("PT.TAMANHO_{0}"),
                            EscapeSql(nomeFilial),
                            EscapeSql(codigoInventario),
                            CreateSizeFields("sum(LEP.EN{0}) AS EN{0}"),
                            getSubQueryVenda(),
                            getSubQueryTroca()
                            );
            return query;
        }

        /// <summary>
        /// Turns each union row into a Movimentacao with 48 size entries. The size name comes from
        /// TAMANHO_t and the quantity from EN_t for t from 1 to 48, so both column sets have to
        /// exist in the result.
        /// </summary>
        public List<Movimentacao> ConvertDataMovimentacao(TableControl source)
        {
            List<entities.Movimentacao> listaMovimentacoes = new List<Movimentacao>();

            foreach (var rowMov in source.DataTable.Select().ToList())
            {
                var movimentacao = new entities.Movimentacao(rowMov["TIPO"]?.ToString().TrimEnd(),
                                                  rowMov["PRODUTO"]?.ToString().TrimEnd(),
                                                  rowMov["DESC_PRODUTO"]?.ToString().TrimEnd(),
                                                  rowMov["DESC_COR_PRODUTO"]?.ToString().TrimEnd()
                                                  );
                var listaQtdPorTamanho = new List<TamanhoInventario>();

                // The bound t < 49 covers sizes 1 through 48, matching the 48 columns generated by
                // CreateSizeFields and ConvertLineToColumnSize.
                for (int t = 1; t < 49; t++)
                {
                    var tamanho = new TamanhoInventario();

                    tamanho.Tamanho.Nome = rowMov["TAMANHO_" + t]?.ToString().TrimEnd();
                    tamanho.Quantidade = rowMov["EN" + t]?.ToInt32(0);

                    movimentacao.TamanhoInventario.Add(tamanho); 
                }
                listaMovimentacoes.Add(movimentacao);
            }

            return listaMovimentacoes;
        }

        /// <summary>
        /// Expands a template holding {0} into 48 comma-separated fields. For example,
        /// "PT.TAMANHO_{0}" becomes "PT.TAMANHO_1, PT.TAMANHO_2, ..., PT.TAMANHO_48". Any other
        /// brace in the template would need doubling, because AppendFormat reads it as a
        /// placeholder.
        /// </summary>
        private string CreateSizeFields(string baseStringField)
        {
            var sb = new StringBuilder();
            var format = baseStringField + ", ";

            // Sizes 1 to 47 each get a trailing ", ". Size 48 is appended separately without one,
            // so the list can end a select clause or a group by.
            for (int i = 1; i < 48; i++)
            {
                sb.AppendFormat(format, i);
            }
            sb.AppendFormat(baseStringField, 48);

            return sb.ToString();
        }

        /// <summary>
        /// One correlated subquery per size sums positive order quantities after the inventory
        /// emission for the same product, color and size number. It relies on the aliases i, ip and
        /// PC from the outer select it is placed in.
        /// </summary>
        public string getSubQueryVenda()
        {
            string query = @"(select sum(QTDE) from LOJA_PEDIDO_PRODUTO subLPP WHERE subLPP.DATA_INCLUSAO > i.EMISSAO and PRODUTO = ip.PRODUTO and QTDE > 0 and TAMANHO = {0}  and COR = PC.COR)  AS EN{0},";
            return ConvertLineToColumnSize(query);
        }

        /// <summary>
        /// Same as getSubQueryVenda, but it sums only negative quantities, which the Troca part of
        /// the union reads as exchanges.
        /// </summary>
        public string getSubQueryTroca()
        {
            string query = @"(select sum(QTDE) from LOJA_PEDIDO_PRODUTO subLPP WHERE subLPP.DATA_INCLUSAO > i.EMISSAO and PRODUTO = ip.PRODUTO and QTDE < 0 and TAMANHO = {0}  and COR = PC.COR)  AS EN{0},";
            return ConvertLineToColumnSize(query);
        }

        /// <summary>
        /// Repeats the template for sizes 1 to 48 with no separator of its own. The templates end
        /// with a comma, so the result also ends with one, and the caller must place another column
        /// right after it, as {1} does.
        /// </summary>
        private string ConvertLineToColumnSize(string internalQuery)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 1; i < 49; i++)
            {
                sb.AppendFormat(internalQuery, i);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Loads the items of one inventory by its id from citeminventario and then loads each
        /// item's sizes by the item's own id, one extra query per item.
        /// </summary>
        public List<ItemInventario> GetItensByInventario(Guid id)
        {
            var sql = $@"select * from citeminventario where [Inventario.id] = '{id}'";
            var source = _manager.SqlQuery(sql);

            var result = new List<ItemInventario>();
            foreach (var row in source.DataTable.Select().ToList())
            {
                // Filial.Nome and Filial.Codigo are both read from the
                // Inventario.Filial.Empresa.Nome column, and Filial.ID takes the inventory id.
                var item = new ItemInventario
                {
                    Inventario =
                        new entities.Inventario()
                        {
                            Codigo = row["Inventario.Codigo"]?.ToString().TrimEnd(),
                            Id = row["Inventario.ID"].ToGuid(),
                            Filial = new entities.Filial()
                            {
                                Nome = row["Inventario.Filial.Empresa.Nome"]?.ToString().TrimEnd(),
                                Codigo = row["Inventario.Filial.Empresa.Nome"]?.ToString().TrimEnd(),
                                ID = row["Inventario.ID"].ToGuid()
                            },
                        },
                    Produto =
                        new entities.Produto()
                        {
                            Codigo = row["Produto.Codigo"]?.ToString().TrimEnd(),
                            ID = row["Produto.ID"].ToGuid()
                        },
                    CorProduto =
                        new CorProduto()
                        {
                            Codigo = row["Variante.Codigo"]?.ToString().TrimEnd(),
                        },
                    Quantidade = row["Quantidade"].ToInt32(0),
                    Id = row["Id"].ToGuid(), // id do item do inventario
                    Tamanhos = new List<TamanhoInventario>()
                };

                // carrego os tamanhos
                item.Tamanhos = GetTamanhosByItemInventario(item.Id);

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Deletes the size rows and then the items of the given inventory, in the same order as
        /// DeleteItem and for the same reason.
        /// </summary>
        public void DeleteItemByInventario(entities.Inventario inventario)
        {
            var sql = $@" 
                        delete from InventorySKU where InventoryItemID in (select id from InventoryItem where InventoryID = '{inventario.Id}'  )
                        delete from  InventoryItem where InventoryID = '{inventario.Id}' 
                    ";

            _manager.SqlExecute(sql);
        }
    }
}
