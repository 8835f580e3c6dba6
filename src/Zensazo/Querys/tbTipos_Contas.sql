SELECT @paginado, byCodigo, teDescricao
FROM tbTipos_Contas
WHERE 1=1 @byCodigo @teDescricao
ORDER BY tbTipos_Contas.byCodigo
