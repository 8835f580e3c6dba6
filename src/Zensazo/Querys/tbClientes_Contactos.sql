SELECT tbClientes_Contactos.inCliente, tbClientes_Contactos.teNome, tbClientes_Contactos.teTelefone, tbClientes_Contactos.teMail
FROM tbClientes_Contactos
WHERE 1=1 @inCliente
