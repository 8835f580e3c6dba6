SELECT @paginado, inCodigo, teNome, teMorada, teContribuinte, teTelefone, teFax, teMail, teSite, byMoeda, teMoeDescricao,
       dhDatCriacao, dhDatEntrada, meObservacoes, loSuspenso, teContacto, inLocalidade, inCodigo_Postal, loAlterado
FROM tbTerceiros
WHERE 1=1 @inCodigo @teNome @teContribuinte
