SELECT inCodigo, teDescricao
FROM tbTipo_Servico
WHERE 1=1 @inCodigo @teDescricao
