<page>
<pos name='name'>20,20,160,20</pos>
<pos name='phone1'>20,60,70,20</pos>
<pos name='phone2'>110,60,70,20</pos>
</page>
