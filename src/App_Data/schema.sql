CREATE TABLE IF NOT EXISTS PGFundTransferRequest (
    TransRefNo text, Request text, Mid text, BankId text, ProductId text, CreatedOn timestamp NOT NULL DEFAULT now());

CREATE OR REPLACE PROCEDURE stp_PGInsertFundTransferRequest(p_TransRefNo text, p_Request text, p_Mid text, p_BankId text, p_ProductId text)
LANGUAGE sql AS $$
    INSERT INTO PGFundTransferRequest (TransRefNo, Request, Mid, BankId, ProductId)
    VALUES (p_TransRefNo, p_Request, p_Mid, p_BankId, p_ProductId)
$$;
